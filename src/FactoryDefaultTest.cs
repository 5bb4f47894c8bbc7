using QuavaVex.MelteNo.Devices.Pedals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SkipRequestCalibrationToggle = MenuHandling.DialogBoxes.DialogBoxHandler.SkipRequestCalibrationToggle;


//script that uses the HWID variables to set a device ID (required for special internal devices used for testing)
public class FactoryDefaultTest : MonoBehaviour
{
    public TMP_Dropdown dropdown;
    public TMP_Text textSerial;
    public Toggle toggleRebootOnSetHwId;


    // Start is called before the first frame update
    void Start()
    {

        // The dropdown is optional; when present it is filled with the RenroTorPedalHardwareId
        // values, so the selected index is cast to the ID byte.
        if(dropdown != null)
        rpmTestScript.FillDropdownWithEnum<RenroTorPedalHardwareId>(dropdown);
    }

    private void OnEnable()
    {
        // Shows the serial of the currently selected pedal each time the screen opens; nothing
        // changes if no pedal is selected.
        if(PedalDeviceHolder.instance.selectedPedal == null)
            return;
        RenroTorPedal pedal = PedalDeviceHolder.instance.selectedPedal;
        textSerial.text =  pedal.SerialNumber;

    }

    public void OnSetHwIdButtonClick()
    { 
        RenroTorPedal pedal = PedalDeviceHolder.instance.selectedPedal;
        if(pedal == null) return;
        pedal.generalFunctionsService.SetFactoryDefaults((byte)dropdown.value, toggleRebootOnSetHwId.isOn);
        // When the device does not reboot, initialisation is rerun so the new defaults are read
        // back.
        if(!toggleRebootOnSetHwId.isOn)
        pedal.RunInitialize();
    }   

    public void OnSetBlMode()
    {
        if(PedalDeviceHolder.instance == null || PedalDeviceHolder.instance.selectedPedal == null) return; 
        PedalDeviceHolder.instance.selectedPedal.analogService.SetBootLoaderMode();
    }
    
public void OnInputFieldSerial(string val)
{   if(val.Length != 10) return;  
    
    if(PedalDeviceHolder.instance.selectedPedal == null) return;
    
    PedalDeviceHolder.instance.selectedPedal.generalFunctionsService.SetProductSerial(val);
}




}
