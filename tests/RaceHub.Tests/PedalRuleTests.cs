using System.Drawing;
using System.Linq;
using QuavaVex.MelteNo.DataObjects;
using QuavaVex.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using Xunit;

// The rules the pedal jobs rest on: the profile's curve and deadzone conversions and the pedal packets' layouts.
public class PedalRuleTests
{
    [Fact]
    public void AProfilesCurveGoesToThePedalsWithOutputsInRowZeroClampedAndIsRefusedWhenItsRowsDiffer()
    {
        // The last output, 120, is clamped to 100.
        var axis = new PedalAxisXML { responseCurveX = new[] { 0, 15, 40, 60, 85, 100 }, responseCurveY = new[] { 0, 10, 30, 55, 80, 120 } };

        // Row 0 comes from Y (outputs) and row 1 from X (inputs).
        Assert.Equal(new byte[,] { { 0, 10, 30, 55, 80, 100 }, { 0, 15, 40, 60, 85, 100 } }, axis.ToResponseCurve());

        // Rows of 3 and 6 points differ, so no curve is made; a null row gives none either.
        axis.responseCurveY = new[] { 0, 50, 100 };
        Assert.Null(axis.ToResponseCurve());
        axis.responseCurveY = null;
        Assert.Null(axis.ToResponseCurve());
    }

    [Fact]
    public void ADeadzonesPercentOfTheCalibratedRangeBecomesCountsThatGiveTheSamePercentBack()
    {
        // A range of 60000: 5 % gives 3000 counts and 12 % gives 7200.
        var pin = new AnalogPin { CalibrationMin = 1000, CalibrationMax = 61000 };
        pin.DeadzoneMin = PedalAxisXML.PercentToCounts(5, pin.CalibratedRange);
        pin.DeadzoneMax = PedalAxisXML.PercentToCounts(12, pin.CalibratedRange);

        Assert.Equal(3000, pin.DeadzoneMin);
        Assert.Equal(7200, pin.DeadzoneMax);
        Assert.Equal(5, pin.DeadzoneMinPercent);
        Assert.Equal(12, pin.DeadzoneMaxPercent);
        // Counts are clamped to 0..65535.
        Assert.Equal(0, PedalAxisXML.PercentToCounts(-5, 60000));
        Assert.Equal(ushort.MaxValue, PedalAxisXML.PercentToCounts(200, 60000));
    }

    [Fact]
    public void ThePedalPacketsCarryReportIdCommandOptionPinAndBigEndianDataFromByteFour()
    {
        // Report id 2, command 31, option 13, pin 1, then each value big-endian (0xF000 gives F0
        // 00), then the flag as 1 at byte 12. The packet is always 64 bytes.
        byte[] calibration = AnalogUtilPIC.SetCalibrationsAndDeadzonesDataPackage(1, 0xF000, 0x0100, 0x0203, 0x0405, true);
        Assert.Equal(new byte[] { 2, 31, 13, 1, 0xF0, 0x00, 0x01, 0x00, 0x02, 0x03, 0x04, 0x05, 1 }, calibration.Take(13));
        Assert.Equal(64, calibration.Length);

        // Option 15 for pin 2, then the six outputs, then the six inputs.
        byte[] curve = AnalogUtilPIC.SetResponseCurveDataPackage(2, new byte[,] { { 0, 7, 16, 29, 53, 100 }, { 0, 20, 40, 60, 80, 100 } });
        Assert.Equal(new byte[] { 2, 31, 15, 2, 0, 7, 16, 29, 53, 100, 0, 20, 40, 60, 80, 100 }, curve.Take(16));
        Assert.Equal(new byte[,] { { 0, 7, 16, 29, 53, 100 }, { 0, 20, 40, 60, 80, 100 } }, AnalogUtilPIC.ReadResponseCurve(curve, 6));

        // Command 30 reads; option 16 asks for the analog inputs.
        byte[] read = AnalogUtilPIC.GetAnalogOptionDataPackage(GetAnalogOptionRequest_tag.Get_Analog_Inputs, 2);
        Assert.Equal(new byte[] { 2, 30, 16, 2 }, read.Take(4));
        byte[] reply = (byte[])read.Clone();
        // The reply carries five big-endian ushorts from byte 4.
        new byte[] { 0x80, 0x00, 0x80, 0x01, 0x40, 0x00, 0x20, 0x00, 0x10, 0x00 }.CopyTo(reply, 4);
        var inputs = AnalogUtilPIC.ReadAnalogInputs(reply);
        Assert.Equal(new ushort[] { 0x8000, 0x8001, 0x4000, 0x2000, 0x1000 }, new[] { inputs.raw, inputs.linearized, inputs.calibrated, inputs.deadzone, inputs.responseCurve });
        Assert.True(AnalogUtilPIC.IsReplyTo(reply, read));
        // Byte 3 is the pin; a reply for another pin does not match.
        reply[3] = 1;
        Assert.False(AnalogUtilPIC.IsReplyTo(reply, read));

        Assert.Equal(new byte[] { 2, 10, 255, 57, 0 }, LEDUtilPIC.CreateSetRGBDataPackage(Color.FromArgb(255, 57, 0)).Take(5));
        Assert.Equal(new byte[] { 2, 1, 4, 0, 0 }, GeneralFunctionsUtilPIC.SetFactoryDefaults(4).Take(5));
        Assert.Equal(new byte[] { 2, 32, 0 }, AnalogUtilPIC.GetPeripheralConnectionStateDataPackage().Take(3));
    }
}
