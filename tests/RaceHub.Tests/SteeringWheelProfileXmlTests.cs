using System;
using Assets.Race_Hub_Scripts.Services.SimData;
using QuavaVex.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// A steering wheel profile saved as the profile manager saves it and imported as the import service
// loads it: the manager keeps it by guid and hands it on (profileAddedEvent) to be applied to the wheel.
public class SteeringWheelProfileXmlTests : IDisposable
{
    readonly ProfileFiles files = new ProfileFiles();

    public SteeringWheelProfileXmlTests()
    {
        Host.Reset();
        // A fresh manager for each test. Its static profileAddedEvent and GetProfile are what the
        // import goes through.
        new GameObject("SteeringWheelProfileManager").AddComponent<SteeringWheelProfileManager>();
    }

    public void Dispose()
    {
        files.Dispose();
        // Removes this test's manager so the next test's one is the only one.
        Host.Reset();
    }

    [Fact]
    public void ASavedProfileLoadsBackWithItsLedsClutchesEncodersAndFlagRules()
    {
        var identifier = new RenroTorSteeringWheelIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Forte,
            SimDeviceManufacturer.Calvelin, SimDeviceWheelType.Formula);
        var saved = SteeringWheelDefaultProfileXmlContainer.Create(identifier, Guid.NewGuid()).ProfileXML;
        // A fractional limit, which must survive the XML round trip exactly.
        saved.rpmLeds[3].activeLimit = 42.5f;
        saved.rpmLeds[3].blinkLimit = 255f;
        // Brightness 200 alongside a colour with fractional channels.
        saved.rpmLeds[3].activeColor = new LedColor(new Color(1f, 0.5f, 0.25f), 200);
        saved.clutchModeLeft = ClutchPaddle.WheelPaddleMode.Split;
        saved.clutchBitepointLeft = 77;
        saved.rotaryModes[1] = AbsoluteEncoder.AbsoluteEncoderMode.Incremental;
        saved.pushButtonLeds[11].inactiveColor = new LedColor(new Color(0f, 1f, 0f), 10);
        saved.shiftLightDropdownSetting = ShiftLightDropdownSettings.CENTERTOSIDE;
        saved.rpmValuesAutoOverride = true;
        // A flag rule as the flag lights panel makes it, stored as the profile stores the wheel's rules.
        var flagRule = new SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags>(FIA_Flags.BlueFlag, 2, 0,
            new LedColor(new Color(0f, 0f, 1f), 127), true, new[] { true, false, false, false, false, true }, 250,
            new LedColor(Color.black, 127));
        // The rule is stored in its XML form, as the profile stores the wheel's rules.
        saved.flagLedGroupPriorityHandlersXml.Add(FlagLedGroupPriorityHandlerXML.FromLedPriorityHandler(flagRule));
        string path = files.PathOf("Forte Formula Wheel Profile.xml");
        // Export returns true when the file is written.
        Assert.True(XMLImportExportService.ExportXmlToPath(saved, path, true, XmlImportExportType.Profile));

        RenroTorSteeringWheelProfileXML added = null;
        EventHandler<RenroTorSteeringWheelProfileXML> onAdded = (sender, profile) => added = profile;
        // Subscribed only around the import and removed in finally, because the event is static
        // and would keep this test's closure alive.
        SteeringWheelProfileManager.profileAddedEvent += onAdded;
        try
        {
            XMLImportExportService.ImportFromPath(path, false, true, false, XmlImportExportType.Profile);
        }
        finally
        {
            SteeringWheelProfileManager.profileAddedEvent -= onAdded;
        }

        Assert.NotNull(added);
        // The manager keeps the very instance it raised, under the saved guid.
        Assert.Same(added, SteeringWheelProfileManager.GetProfile(saved.guid));
        // Fifteen rev LEDs, as on the wheel.
        Assert.Equal(15, added.rpmLeds.Length);
        Assert.Equal(42.5f, added.rpmLeds[3].activeLimit);
        Assert.Equal(255f, added.rpmLeds[3].blinkLimit);
        Assert.Equal(saved.rpmLeds[3].activeColor, added.rpmLeds[3].activeColor);
        Assert.Equal(saved.pushButtonLeds[11].inactiveColor, added.pushButtonLeds[11].inactiveColor);
        Assert.Equal(ClutchPaddle.WheelPaddleMode.Split, added.clutchModeLeft);
        Assert.Equal(77, added.clutchBitepointLeft);
        Assert.Equal(AbsoluteEncoder.AbsoluteEncoderMode.Incremental, added.rotaryModes[1]);
        Assert.Equal(ShiftLightDropdownSettings.CENTERTOSIDE, added.shiftLightDropdownSetting);
        Assert.True(added.rpmValuesAutoOverride);

        // The flag rule as it is rebuilt for the wheel from the loaded profile.
        var ruleXml = Assert.Single(added.flagLedGroupPriorityHandlersXml);
        // The identifier's type comes from its presentable string, and the value is parsed as that
        // enum's member name.
        var identifierType = LedPriorityHandlerXML.GetIdentifierTypeFromPresentableString(ruleXml.identifierTypePresentable);
        var loadedRule = new SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags>(
            (FIA_Flags)Enum.Parse(identifierType, ruleXml.identifierValue), ruleXml);
        Assert.Equal(FIA_Flags.BlueFlag, loadedRule.Identifier);
        Assert.Equal(2, loadedRule.PriorityLevel);
        // The 2 and the 0 given to the rule come back as its priority level and active value.
        Assert.Equal(0, loadedRule.activeValue);
        // Colours, LED bits and blink rate are compared together through Equals.
        Assert.True(flagRule.priority.Equals(loadedRule.priority));
    }
}
