/*
 * Shows the firmware state of the selected pedal: a localized title that says whether an update is
 * due, and a version label. The update button is enabled when the firmware is outdated or the
 * build is a debug build. Start and OnEnable both refresh the display. OnButtonYesClick opens a
 * confirmation dialog, and its confirm action starts the update.
 */
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.MelteNo.Devices.Pedals;
using MenuHandling.DialogBoxes;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Serialization;
 
public class FirmWareUpdateScript : MonoBehaviour
{
    [FormerlySerializedAs("FirmwareVersionLabel")]
    public TextMeshProUGUI firmwareVersionLabelPro;

    [SerializeField]
    private TextMeshProUGUI panelMenuFirmwareVersionTitleText;
    
    public Button updateFirmwareButton;

    [SerializeField]
    LocalizedString firmwareUpdateOkButtonText;

    [SerializeField]
    LocalizedString firmwareUpdateCancelButtonText;

    [SerializeField]
    LocalizedString firmwareUpdateTitle;

    [SerializeField]
    LocalizedString firmwareUpdateDialogText;

    [SerializeField]
    LocalizedString updateWithArgs;
    [SerializeField]
    LocalizedString isUpToDateWithArgs;
    [SerializeField]
    LocalizedString localizedStringPedal;
    [SerializeField]
    LocalizedString localizedStringVersion;

    // Start is called before the first frame update
    void Start()
    {
        DisplayFirmwareVersion();
    }

    private void OnEnable()
    {
        // With no holder or no selected pedal, the button keeps its previous interactable state.
        if(PedalDeviceHolder.instance == null || PedalDeviceHolder.instance.selectedPedal == null)
            return;

        SetUpdateButtonInteractability();
        DisplayFirmwareVersion();
    }

    void SetUpdateButtonInteractability()
    { 
        // Debug builds leave the button usable whatever the firmware state.
        if(PedalDeviceHolder.instance.selectedPedal?.FirmwareVersion?.UpdateState == UpdateState.OutDated || Debug.isDebugBuild)
        {
            updateFirmwareButton.interactable = true;
        }
        else
        {
            updateFirmwareButton.interactable = false;
        }
    }
    
    void DisplayFirmwareVersion()
    {
        RenroTorPedal pedal = PedalDeviceHolder.instance?.selectedPedal;
        if(pedal == null) return;
        
         if(pedal.FirmwareVersion?.UpdateState == UpdateState.OutDated)
         {
             panelMenuFirmwareVersionTitleText.text = updateWithArgs.GetLocalizedString(localizedStringPedal.GetLocalizedString());
         }
         else
         {
             panelMenuFirmwareVersionTitleText.text =
                 isUpToDateWithArgs.GetLocalizedString(localizedStringPedal.GetLocalizedString()); 
         }

        // The label is optional, but the title above is always set first.
        if (firmwareVersionLabelPro == null)
            return;

        // Exact type match, so a subclass of DateBasedFirmwareVersion takes the else branch and
        // gets the version prefix.
        if (pedal.FirmwareVersion != null &&
            pedal.FirmwareVersion.GetType() ==
            typeof(Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions.
                DateBasedFirmwareVersion))
        {
            // Date-based versions are shown without the localized version prefix.
            firmwareVersionLabelPro.text = pedal.FirmwareVersion?.PresentableString;
        }
        else
        {
            firmwareVersionLabelPro.text = localizedStringVersion.GetLocalizedString() + pedal.FirmwareVersion?.PresentableString;
    
        }




    }

    public void OnButtonYesClick() 
    {
         // "pedals'" is passed as the format argument of the localized dialog text.
         DialogBoxHandler.instance.SpawnUserAskDialog(firmwareUpdateTitle.GetLocalizedString(),
             firmwareUpdateDialogText.GetLocalizedString("pedals'"), () => 
             {
                 // The selected pedal is read when the user confirms, not when the dialog opens.
                 PedalDeviceHolder.instance.selectedPedal?.UpdateFirmware();
             },
             firmwareUpdateOkButtonText, firmwareUpdateCancelButtonText);
    }
}
