using System;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.Services.SoftwareUpdate;
using Xunit;

// A device's firmware as it reports it (the wheel a version struct, the pedals their build date and
// time as text), compared with the newest firmware online to give the device's update state.
public class FirmwareVersionTests
{
    [Theory]
    [InlineData(1, 4, 2, UpdateState.OutDated)]
    [InlineData(1, 5, 0, UpdateState.Official)]
    [InlineData(2, 0, 0, UpdateState.Beta)]
    public void TheWheelsFirmwareVersionIsComparedWithTheNewestOnline(byte major, byte minor, byte build, UpdateState expected)
    {
        var reply = new USB_FIRMWARE_VERSION_RESP();
        reply.Version.MAJOR = major;
        reply.Version.MINOR = minor;
        reply.Version.BUILD = build;
        var firmware = VersionBasedFirmwareVersion.FromWheelFirmwareVersionStruct(reply);

        Assert.Equal(expected, firmware.CompareAndSetUpdateState(new Version(1, 5, 0)));
        Assert.Equal(expected, firmware.UpdateState);
    }

    [Theory]
    [InlineData("Aug 25 202114:03:51\0\0\0", "2021-08-25 14:03:51", UpdateState.Official)]
    [InlineData("Aug  5 202109:30:00", "2021-08-05 09:30:00", UpdateState.OutDated)]
    [InlineData("Sep  1 202108:00:00", "2021-09-01 08:00:00", UpdateState.Beta)]
    public void ThePedalsBuildDateIsReadAndComparedByDayWithTheNewestOnline(string reported, string built, UpdateState expected)
    {
        var firmware = DateBasedFirmwareVersion.FromSTMDateTimeMacro(reported);
        var online = DateBasedFirmwareVersion.FromOnlineFile("2021-08-25\n");

        Assert.Equal(DateTime.Parse(built, System.Globalization.CultureInfo.InvariantCulture), firmware.Date);
        Assert.Equal(expected, firmware.CompareAndSetUpdateState(online));
    }
}
