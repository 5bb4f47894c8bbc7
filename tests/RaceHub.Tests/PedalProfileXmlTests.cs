using System;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Xunit;

// A pedal profile made from the pedals' analog pins, exported and imported as the pedal panel does.
public class PedalProfileXmlTests : IDisposable
{
    readonly ProfileFiles files = new ProfileFiles();

    public void Dispose()
    {
        files.Dispose();
    }

    [Fact]
    public void APedalProfileLoadsBackWithItsDeadzonesResponseCurvesCalibrationAndColour()
    {
        // With calibration 0–1000, deadzones 50 and 950 are exported as 5 and 95 percent.
        var throttle = new AnalogPin
        {
            CalibrationMin = 0,
            CalibrationMax = 1000,
            DeadzoneMin = 50,
            DeadzoneMax = 950,
            ResponseCurveActive = true,
            // Row 0 the outputs, row 1 the inputs.
            ResponseCurve = new byte[,] { { 0, 10, 30, 55, 80, 100 }, { 0, 15, 40, 60, 85, 100 } }
        };
        var saved = new RenroTorPedalProfileXML
        {
            guid = Guid.NewGuid(),
            DeviceClass = SimDeviceClass.Invicta,
            throttle = new PedalAxisXML(throttle),
            brake = new PedalAxisXML(new AnalogPin()),
            clutch = new PedalAxisXML(new AnalogPin()),
            brakeCalibrationMax = 40000,
            red = 255,
            green = 64,
            blue = 0
        };
        string path = files.PathOf("Invicta Pedals Profile.xml");
        Assert.True(XMLImportExportService.ExportXmlToPath(saved, path, true, XmlImportExportType.Profile));

        var loaded = Assert.IsType<RenroTorPedalProfileXML>(
            XMLImportExportService.ImportFromPath(path, false, true, false, XmlImportExportType.Profile));

        // Row 0 goes to responseCurveY and row 1 to responseCurveX.
        Assert.Equal(new[] { 0, 10, 30, 55, 80, 100 }, loaded.throttle.responseCurveY);
        Assert.Equal(new[] { 0, 15, 40, 60, 85, 100 }, loaded.throttle.responseCurveX);
        Assert.True(loaded.throttle.responseCurveActive);
        Assert.Equal(5, loaded.throttle.deadzoneMinimum);
        Assert.Equal(95, loaded.throttle.deadzoneMaximum);
        Assert.False(loaded.brake.responseCurveActive);
        Assert.Equal(40000, loaded.brakeCalibrationMax);
        Assert.Equal(new byte[] { 255, 64, 0 }, new[] { loaded.red, loaded.green, loaded.blue });
        Assert.Equal(saved.guid, loaded.guid);
        Assert.Equal(SimDeviceClass.Invicta, loaded.DeviceClass);
    }
}
