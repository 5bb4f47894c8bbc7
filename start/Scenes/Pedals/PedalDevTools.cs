// The pedal developer tools, a child of the developer page of their own: calibration min or max per pin, RGB and the
// bootloader request (PedalCalibrationDevTools), and the factory defaults with the hardware id, the serial number and
// the bootloader request (FactoryDefaultTest). Opening it makes the pedal holder pick the pedals connected then.
using QuavaVex.MelteNo;
using RaceHub.Start.Scenes.Shell;
using UnityEngine;
using static RaceHub.Start.Scenes.Pedals.PedalWidgets;

namespace RaceHub.Start.Scenes.Pedals
{
    public static class PedalDevTools
    {
        public static void Build(Transform page, GameObject holderObject)
        {
            GameObject tools = Ui.Object("PedalTools", page);
            var content = tools.AddComponent<ContentPanelPedalsHandler>();
            content.objectsToDisableOnEnable = content.objectsToEnableOnEnable = new[] { holderObject };

            var calibration = tools.AddComponent<PedalCalibrationDevTools>();
            Transform t = tools.transform;
            Dropdown(t, "Pin", System.Enum.GetNames(typeof(PedalPin)), calibration.OnPedalPinDropdownChanged);
            Dropdown(t, "Method", new[] { "CalMin", "CalMax" }, calibration.OnCalibrationMethodChanged);
            TmpInputField(t, "CalibrationValue", calibration.OnCalibrationValueInputChanged);
            calibration.redInput = TmpInputField(t, "Red");
            calibration.greenInput = TmpInputField(t, "Green");
            calibration.blueInput = TmpInputField(t, "Blue");
            Ui.Button(t, "SetRGB", "Set RGB", ColorStyleNames.SECONDARY, calibration.OnRgbButtonPress);
            Ui.Button(t, "Bootloader", "Bootloader", ColorStyleNames.SECONDARY, calibration.EnterBootloader);

            var factory = tools.AddComponent<FactoryDefaultTest>();
            factory.dropdown = Dropdown(t, "HardwareId", new string[0]);
            factory.toggleRebootOnSetHwId = Toggle(t, "Reboot");
            Ui.Button(t, "SetHardwareId", "Set hardware id", ColorStyleNames.SECONDARY, factory.OnSetHwIdButtonClick);
            factory.textSerial = Ui.Label(t, "Serial", "");
            TmpInputField(t, "SerialInput", factory.OnInputFieldSerial);
            Ui.Button(t, "BootloaderMode", "Bootloader mode", ColorStyleNames.SECONDARY, factory.OnSetBlMode);
        }
    }
}
