using System;
using System.Linq;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using QuavaVex.Utils;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using ServicesAndManagers.ProfileManagers;
using Xunit;

// A wheelbase preset saved and imported as the wheelbase panel does it, then turned back into the
// device profile it sends. The profile's byte store starts with its guid, which the wheelbase keeps.
public class WheelbaseProfileXmlTests : IDisposable
{
    readonly ProfileFiles files = new ProfileFiles();

    public void Dispose()
    {
        files.Dispose();
    }

    [Fact]
    public void AnImportedPresetBecomesAProfileWhoseByteStoreCarriesThePresetGuid()
    {
        // A profile read from a wheelbase that never stored a guid: the preset gets a new one.
        var extraData = new byte[] { 9, 8, 7 };
        var profile = new WheelbaseProfile { Name = "Street", ByteStore = new byte[16].Concat(extraData).ToArray() };
        profile.SetSetting(WheelbaseProfileSettings.addr_main_gain, 80);
        profile.SetSetting(WheelbaseProfileSettings.addr_max_angle, 900);
        var saved = new WheelbaseProfileXML
        {
            guid = Guid.NewGuid(),
            name = profile.Name,
            byteStore = profile.ByteStore,
            settings = SerializableKeyValuePair<WheelbaseProfileSettings, int>.ListFromDictionary(profile.Settings)
        };
        string path = files.PathOf("Wheelbase Preset - Street.xml");
        Assert.True(XMLImportExportService.ExportXmlToPath(saved, path, true, XmlImportExportType.Preset));

        WheelbaseProfileXML added = null;
        EventHandler<WheelbaseProfileXML> onAdded = (sender, preset) => added = preset;
        WheelbaseProfileManager.profileAddedEvent += onAdded;
        try
        {
            XMLImportExportService.ImportFromPath(path, false, true, false, XmlImportExportType.Preset);
        }
        finally
        {
            WheelbaseProfileManager.profileAddedEvent -= onAdded;
        }

        Assert.NotNull(added);
        WheelbaseProfile loaded = added.ToWheelbaseProfile();
        Assert.Equal(saved.guid, loaded.guid);
        Assert.Equal(saved.guid.ToByteArray(), loaded.ByteStore.Take(16).ToArray());
        Assert.Equal(extraData, loaded.ByteStore.Skip(16).ToArray());
        Assert.False(loaded.hasNewGuid);
        Assert.False(loaded.Dirty);
        Assert.Equal("Street", loaded.Name);
        Assert.Equal(80, loaded.Settings[WheelbaseProfileSettings.addr_main_gain]);
        Assert.Equal(900, loaded.Settings[WheelbaseProfileSettings.addr_max_angle]);
    }
}
