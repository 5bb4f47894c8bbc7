/*
 * Offers UI handlers for pedal development tools on the pedal currently selected in
 * PedalDeviceHolder. Two dropdown handlers store the target pin and calibration method. The value
 * field and RGB button read those choices and send to that pedal. Dropdown indices are cast
 * straight to enums, so option order must match enum order.
 */
using UnityEngine;
using TMPro;
using System;
using System.Drawing;
using UnityEngine.Serialization;
using Color = UnityEngine.Color;

public class PedalCalibrationDevTools : MonoBehaviour
{
    private PedalPin _pedalPin;
    public TMP_InputField redInput;
    public TMP_InputField greenInput;
    public TMP_InputField blueInput;
    
    private CalibrationMethod _calibrationMethod;
    
    public void OnPedalPinDropdownChanged(int index)
    {
        // Index 0 maps to the first PedalPin member, 1 to the second, and so on; no range check.
        _pedalPin = (PedalPin)index;
    }

    public void OnCalibrationMethodChanged(int val)
    {
        _calibrationMethod =(CalibrationMethod)val;
    }

    /// <summary>
    /// Writes either the min or the max calibration of the chosen pin, depending on the method
    /// dropdown.
    /// </summary>
    public void OnCalibrationValueInputChanged(string input)
    {
        try
        {
            // Non-numeric text, or a number outside 0 to 65535, throws here and lands in the catch
            // below.
            ushort newVal = UInt16.Parse(input);
            
               var pedal = PedalDeviceHolder.instance.selectedPedal;
            
            
            switch (_calibrationMethod)
            {
                case CalibrationMethod.CalMin:
                    // The pin is passed as its integer value.
                    pedal.analogService.SetCalibrationMin(_pedalPin.EnumToInt(), newVal);
                    break;
                case CalibrationMethod.CalMax:
                    pedal.analogService.SetCalibrationMax(_pedalPin.EnumToInt(), newVal);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        catch
        {
            Debug.LogWarning("input was not a ushort - enter a number between 0-65535");
        }
    }


    public void OnRgbButtonPress()
    {
        var pedal = PedalDeviceHolder.instance.selectedPedal;
        
        // Empty fields are written back as "0", so the UI shows the value actually sent.
        if (redInput.text == string.Empty)
        {
            redInput.text = 0.ToString();
        }
        
        if (greenInput.text == string.Empty)
        {
            greenInput.text = 0.ToString();
        }
        if (blueInput.text == string.Empty)
        {
            blueInput.text = 0.ToString();
        }

        // Non-numeric text throws in Convert.ToInt32, and any channel outside 0 to 255 throws in
        // FromArgb; neither is caught.
        var newColor = System.Drawing.Color.FromArgb(Convert.ToInt32(redInput.text), Convert.ToInt32(greenInput.text), Convert.ToInt32(blueInput.text));
        
        pedal.LedService.SetRGB(newColor);
        // Saves all settings right after the color change, not only the color.
        pedal.generalFunctionsService.SaveAllSettings();
    }

    /// <summary>
    /// puts the pedals in bootloader mode to upload new firmware
    /// </summary>
    public void EnterBootloader()
    {
        PedalDeviceHolder.instance.selectedPedal.analogService.SetBootLoaderMode();
    }
    
    /// <summary>
    /// Member order matches the method dropdown: index 0 is CalMin, 1 is CalMax.
    /// </summary>
    private enum CalibrationMethod
    {
        CalMin,
        CalMax
    }
}
