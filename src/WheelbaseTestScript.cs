using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Manager;
using Assets.Race_Hub_Scripts.MelteNo;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using DeviceProgramming.Memory;
using LibUsbDfu;
using Race_Hub_Scripts.MelteNo.DataObjects;
using UnityEngine;
using TMPro;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;

/// <summary>
/// Test page for the first connected wheelbase: live input value, serial hardware-prefix rewrite,
/// and profile export and import.
/// </summary>
public class WheelbaseTestScript : MonoBehaviour
{

    public TMP_Text textInputActual;
    public TMP_Dropdown dropdownHwId;
    // Start is called before the first frame update
    void Start()
    {
        rpmTestScript.FillDropdownWithEnum<RenroTorDeviceHardwareId>(dropdownHwId);
    }

    // Update is called once per frame
    void Update()
    {
        // Polls every frame. With no wheelbase, the text keeps its last value.
        List<RenroTorWheelbase> connectedWheelbases = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>();
        if (connectedWheelbases.Count == 0)
        {
            return;
        }

        RenroTorWheelbase wheelbase = connectedWheelbases[0];
        UpdateInputActual(wheelbase);
    }

    void UpdateInputActual(RenroTorWheelbase wheelbase)
    {
        var data = wheelbase.InputActual;
        
        int signedInput = 0;

          // Reads the raw value as 16-bit two's complement: 65535 becomes -1 and 32768 becomes
          // -32768.
          if (data > 32767)
          {
            signedInput = (65536 - data) * -1;
          }
          else
          {
            signedInput = data;
          }
        textInputActual.text = signedInput.ToString();
    }

    public void OnSetHwId()
    {
        // The dropdown index maps to enum declaration order. This relies on Start filling the
        // dropdown from the same enum.
        var deviceHwId = ((RenroTorDeviceHardwareId[])System.Enum.GetValues(typeof(RenroTorDeviceHardwareId)))[dropdownHwId.value];
        List<RenroTorWheelbase> connectedWheelbases = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>();
        if (connectedWheelbases.Count == 0)
        {
            return;
        }
        
        RenroTorWheelbase wheelbase = connectedWheelbases[0];
        var pidVidHolders = wheelbase.BootloaderIds;
        var serialNumber = wheelbase.SerialNumber;
        // The serial must have at least three characters, or Substring throws.
        var firstString = serialNumber.Substring(0, 3);
        var replacingString = string.Empty;
        switch (deviceHwId)
        {
            case RenroTorDeviceHardwareId.Invicta:
                replacingString = "D26";
                break;
            case RenroTorDeviceHardwareId.Forte:
                replacingString = "D27";
                break;
            case RenroTorDeviceHardwareId.LaPrima:
                replacingString = "D28";
                break;
            case RenroTorDeviceHardwareId.TonyKanaan:
                replacingString = "D39";
                break;
            // No serial prefix is known for Pagani, so the serial is left as it is.
            case RenroTorDeviceHardwareId.Pagani:
                return;
            default:
                replacingString = "D26";
                break;

        }

        // If the prefix already matches, skip the bootloader round trip.
        if (firstString.Equals(replacingString))
        {
            return;
        }
        // Replace rewrites every occurrence of those three characters, not only the leading ones.
        var newSerialNumber = serialNumber.Replace(firstString, replacingString);
        // The new serial's ASCII bytes form one segment at a fixed device address.
        var segment = new Segment(0x90100000, Encoding.ASCII.GetBytes(newSerialNumber));
        var rawMemory = new RawMemory();
        rawMemory.TryAddSegment(segment);
        Device usbDevice = null;
        bool deviceOpen = false;
        // Enter bootloader mode before the task searches bootloader IDs. The first ID that opens
        // is used.
        wheelbase.EnterBootloaderMode();
        
        SoftwareUpdateService.IsUpdatingFirmware = true;
        

        // Runs off the main thread, so this method returns before the write completes.
        Task.Run(() =>
        {
            foreach (var pidVid in pidVidHolders)
            {
                deviceOpen = SoftwareUpdateService.TryOpenUsbDevice(pidVid, out usbDevice);
                if (deviceOpen)
                    break;
            }
            if(!deviceOpen)
            {
                SoftwareUpdateService.IsUpdatingFirmware = false;
                return;
            }

            SoftwareUpdateService.DownloadFileToUsbDevice(usbDevice, rawMemory,
                (o, args) =>
                {
                });
            
            SoftwareUpdateService.IsUpdatingFirmware = false;
        }).ContinueWith(write => SoftwareUpdateService.IsUpdatingFirmware = false, TaskContinuationOptions.OnlyOnFaulted);
    }

    public void ExportProfileTest()
    {
        List<RenroTorWheelbase> connectedWheelbases = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>();
        if (connectedWheelbases.Count == 0)
        {
            var profile = new WheelbaseProfile();
            profile.Name = "testSjov";
            var simInv = new RenroTorWheelbaseInvicta("", null, null, null);
            simInv.profiles.Add(profile);
            typeof(QuavaVex.MelteNo.Devices.RenroTorDevice).GetProperty("FirmwareVersion")
                .SetValue(simInv, new VersionBasedFirmwareVersion(new System.Version(1,2,3)));
            XMLImportExportService.ExportXml<WheelbaseProfileXML, WheelbaseProfile, RenroTorWheelbase>(
                new WheelbaseProfileXML(0, simInv), QuavaVex.MelteNo.SimDeviceType.Wheelbase, true, XmlImportExportType.Profile);
            return;
        }

        RenroTorWheelbase wheelbase = connectedWheelbases[0];
        
        
        
        // Exports the profile at index 0 of the first wheelbase.
        XMLImportExportService.ExportXml<WheelbaseProfileXML, WheelbaseProfile, RenroTorWheelbase>(
            new WheelbaseProfileXML(0, wheelbase), QuavaVex.MelteNo.SimDeviceType.Wheelbase, true, XmlImportExportType.Profile);
        
    }

    public void ImportProfileTest()
    {
        XMLImportExportService.ImportXML(QuavaVex.MelteNo.SimDeviceType.Wheelbase,
            XmlImportExportType.Profile);
    }

}
