/*
 * Flashes a firmware file to a wheelbase in DFU mode when doTest is set. Update opens a file
 * dialog, and a background task then opens the first matching USB device. That task loads the file
 * as one memory segment at a fixed start address, downloads it to the device and manifests it.
 * Progress messages and errors go to ErrorInformer.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using QuavaVex.Services;
using UnityEngine;
using DeviceProgramming.Memory;
using LibUsbDfu;
using LibUsbDotNet;
using SFB;

public class LibUsbDfuTest : MonoBehaviour
{
    public bool doTest;
    
    private const ulong
        StartAddressWheelbase = 0x9000_0000;
    
    public string defaultPath = "";
    
    void Update()
    {
        if (doTest)
        {
            doTest = false;
            // The flag is cleared before starting so a single request runs one test; the file is
            // chosen on Unity's main thread, the DFU work runs off it and reports its failure.
            var paths = StandaloneFileBrowser.OpenFilePanel("Select FW", defaultPath, "bin", false);
            Task.Run(() => DfuTest(paths)).ContinueWith(t => ErrorInformer.AddException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    void DfuTest(string[] paths)
    {
        Device device;
        try
        {
            // Any exception from opening the device ends the test before the file is read.
            device = Device.OpenFirst(UsbDevice.AllDevices, 0x2433, 0xB300);
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage("Didn't find wheelbase in dfu mode");
            ErrorInformer.AddException(e);
            return;
        }

        if (paths == null || paths.Length == 0)
        {
            // Cancel was pressed
            return;
        }
        
        var data = File.ReadAllBytes(paths[0]);
        // The whole file becomes one segment starting at StartAddressWheelbase.
        Segment firmware = new(StartAddressWheelbase, data);

        RawMemory memory = new();
        memory.TryAddSegment(firmware);
        
        device.DownloadProgressChanged += OnDownloadFileProgress;

        // Manifest follows the download so the device takes up the written image; only then is the
        // handle closed and disposed.
        device.DownloadFirmware(memory);
        device.Manifest();
        device.Close();
        device.Dispose();
    }
    
    public void OnDownloadFileProgress(object sender, System.ComponentModel.ProgressChangedEventArgs eventArgs)
    {
        ErrorInformer.AddErrorMessage($"Download Progress: {eventArgs.ProgressPercentage}");
    }
}
