/*
 * XML form of a pedal profile: device class and manufacturer, the throttle, brake and clutch axis
 * settings, the brake calibration maximum, an RGB colour, a guid and version strings.
 * SetSettingsFromPedal reads all of these from a connected pedal. ApplyToPedal writes them back to
 * the device and saves them. ValidateValues gives a loaded profile that lacks a guid a new one and
 * re-exports it.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices.Pedals;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.XML.Pedals
{
    [Serializable]
    [XmlRoot("RaceHubPedalProfile")]
    public class RenroTorPedalProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        /// <summary>
        /// Has no setter, so XmlSerializer neither writes nor reads it. Only the pedal constructor
        /// sets it; on the parameterless path it stays null.
        /// </summary>
        public string DefaultFileName { get; }
        public Type ProfileType => GetType();

        [XmlElement("PedalClass")]
        public SimDeviceClass DeviceClass { get; set; }

        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        [XmlElement("Throttle")]
        public PedalAxisXML throttle;
        [XmlElement("Brake")]
        public PedalAxisXML brake;
        [XmlElement("Clutch")]
        public PedalAxisXML clutch;
        [XmlElement("Red")]
        public byte red;
        [XmlElement("Green")]
        public byte green;
        [XmlElement("Blue")]
        public byte blue;
        /// <summary>
        /// A file without this element keeps ushort.MaxValue as the brake maximum.
        /// </summary>
        [XmlElement("BrakeCalibrationMax")]
        public ushort brakeCalibrationMax = ushort.MaxValue;

        public Guid guid { get; set; }

        public string RaceHubVersion { get; set; }

        public string FirmwareVersion { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Fields keep their defaults until
        /// deserialization fills them.
        /// </summary>
        public RenroTorPedalProfileXML()
        {
        }

        public RenroTorPedalProfileXML(RenroTorPedal pedals)
        {
            DefaultFileName = pedals.GetDeviceName() + " Profile";
            // Each profile made from a pedal gets a new guid.
            guid = Guid.NewGuid();
            SetSettingsFromPedal(pedals);
        }

        public void SetSettingsFromPedal(RenroTorPedal pedals)
        {
            DeviceClass = pedals.GetDeviceIdentifier().DeviceClass;
            DeviceManufacturer = pedals.GetDeviceIdentifier().DeviceManufacturer;
            RaceHubVersion = Application.version;
            // These are exact type checks, so a subclass of either firmware type matches neither,
            // and FirmwareVersion keeps its previous value. The date uses the invariant culture so
            // the text does not depend on the machine's locale.
            if (pedals.FirmwareVersion.GetType() == typeof(Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions.DateBasedFirmwareVersion))
            {
                FirmwareVersion =
                    ((Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions.DateBasedFirmwareVersion)pedals.FirmwareVersion).Date.ToString(CultureInfo.InvariantCulture);
            }
            else if (pedals.FirmwareVersion.GetType() == typeof(Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions.VersionBasedFirmwareVersion))
            {
                FirmwareVersion = (
                    (Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions.VersionBasedFirmwareVersion)pedals.FirmwareVersion).Version.ToString();
            }

            var analogSettings = pedals.analogSettings;
            // Each axis is read from the analog pin at its PedalPin index.
            throttle = new PedalAxisXML(analogSettings.AnalogPins[PedalPin.Throttle.EnumToInt()]);
            brake = new PedalAxisXML(analogSettings.AnalogPins[PedalPin.Brake.EnumToInt()]);
            clutch = new PedalAxisXML(analogSettings.AnalogPins[PedalPin.Clutch.EnumToInt()]);
            // The brake maximum is also stored on its own, because ApplyToPedal restores it from
            // this field rather than from the pedal.
            brakeCalibrationMax = (ushort)analogSettings.AnalogPins[PedalPin.Brake.EnumToInt()].CalibrationMax;
            red = pedals.RGB.R;
            green = pedals.RGB.G;
            blue = pedals.RGB.B;
        }

        /// <summary>
        /// Sends the profile's settings to the pedals and saves them: each pin's deadzones (kept in
        /// percent of the pin's calibrated range), response curve and its active state, the brake's
        /// calibration maximum and the LED colour. An axis the file lacks is left as it is.
        /// </summary>
        public void ApplyToPedal(RenroTorPedal pedals)
        {
            var axes = new[] { throttle, brake, clutch };
            for (int pin = 0; pin < axes.Length; pin++)
            {
                // pin also serves as the analog pin index, so the array order throttle, brake,
                // clutch is taken as the pin order.
                var analogPin = pedals.analogSettings.AnalogPins[pin];
                if (axes[pin] == null)
                {
                    continue;
                }
                // Only the brake restores its calibration maximum from the profile; the other axes
                // keep the pedal's current maximum. The deadzones are converted against the chosen
                // maximum minus the pedal's minimum. For example, a maximum of 4000 and a minimum
                // of 1000 give a range of 3000.
                var calibrationMax = pin == PedalPin.Brake.EnumToInt() ? brakeCalibrationMax : analogPin.CalibrationMax;
                var range = calibrationMax - analogPin.CalibrationMin;
                pedals.analogService.SetCalibrationsAndDeadzones(pin, (ushort)calibrationMax, (ushort)analogPin.CalibrationMin,
                    PedalAxisXML.PercentToCounts(axes[pin].deadzoneMaximum, range), PedalAxisXML.PercentToCounts(axes[pin].deadzoneMinimum, range), axes[pin].responseCurveActive);
                var curve = axes[pin].ToResponseCurve();
                // A curve whose second dimension differs in length from the pedal's current curve
                // is skipped, and the pedal keeps its curve.
                if (curve != null && curve.GetLength(1) == analogPin.ResponseCurve.GetLength(1))
                {
                    pedals.analogService.SetFullResponseCurve(pin, curve);
                }
            }
            pedals.LedService.SetRGB(System.Drawing.Color.FromArgb(red, green, blue));
            // Saved once, after every axis and the colour have been written.
            pedals.generalFunctionsService.SaveAllSettings();
        }

        public void ValidateValues(string path = null)
        {
            var updated = false;
            // A guid of Guid.Empty after loading marks a profile that needs completing. It gets a
            // new guid, a fixed manufacturer and the current application version.
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
                updated = true;
                DeviceManufacturer = SimDeviceManufacturer.Calvelin;
                RaceHubVersion = Application.version;
            }

            // The file is rewritten only when something changed and a path was given, so later
            // loads find the guid and skip this step.
            if (updated && path != null)
            {
                XMLImportExportService.ExportXmlToPath(this, path, true, XmlImportExportType.Profile);
            }
        }
    }
}
