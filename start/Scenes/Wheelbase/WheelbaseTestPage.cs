// The wheelbase's developer tools: WheelbaseTestScript on a child of its own on the developer page (its input value,
// the hardware id drop-down and the profile export and import buttons), and LibUsbDfuTest on another (its button
// sets doTest, as the inspector's tick does: it asks for a .bin and flashes it into the wheelbase in DFU mode).
using System.Collections.Generic;
using RaceHub.Start.Scenes.Shell;
using TMPro;
using UnityEngine;

namespace RaceHub.Start.Scenes.Wheelbase
{
    public static class WheelbaseTestPage
    {
        public static void Build(Dictionary<ContentPanelType, ContentPanel> panels)
        {
            GameObject g = Ui.Object("WheelbaseTest", panels[ContentPanelType.DEVPLAYGROUND].Pages["Tests"]);
            var test = g.AddComponent<WheelbaseTestScript>();
            Ui.Label(g.transform, "InputLabel", "Wheelbase input");
            test.textInputActual = Ui.Label(g.transform, "InputActual", "");
            test.dropdownHwId = Ui.Object("HardwareId", g).AddComponent<TMP_Dropdown>();
            Ui.Button(g.transform, "SetHardwareId", "Set hardware id", ColorStyleNames.SECONDARY, test.OnSetHwId);
            Ui.Button(g.transform, "ExportProfile", "Export profile", ColorStyleNames.SECONDARY, test.ExportProfileTest);
            Ui.Button(g.transform, "ImportProfile", "Import profile", ColorStyleNames.SECONDARY, test.ImportProfileTest);

            GameObject dfu = Ui.Object("LibUsbDfuTest", panels[ContentPanelType.DEVPLAYGROUND].Pages["Tests"]);
            var dfuTest = dfu.AddComponent<LibUsbDfuTest>();
            Ui.Button(dfu.transform, "FlashBin", "Flash a .bin into the wheelbase (DFU)", ColorStyleNames.SECONDARY, () => dfuTest.doTest = true);
        }
    }
}
