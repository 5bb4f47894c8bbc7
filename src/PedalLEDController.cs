/*
 * Keeps a pedal's LED colour, the HSV colour picker and the on-screen pedal model in step. Start
 * subscribes to the picker's drag and drag-end events. OnEnable shows or hides the picker and
 * loads a starting colour: the pedal's current RGB, then hue, saturation and value saved in
 * PlayerPrefs, then the pedal's default colour. Each picker change goes through SetColor, which
 * writes to the pedal, starts a device save, repaints the model and glow and stores the colour.
 * RainbowEffectTest instead sends a moving rainbow to the pedal's addressable LEDs.
 */
using QuavaVex.MelteNo.Devices.Pedals;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class PedalLEDController : MonoBehaviour
{
    public LEDColorPickerHSV colorPickerHSV;
    public Color playerPrefColor;
    public MeshRenderer[] pedalLEDrenderer;
    public MeshRenderer[] pedalLEDGlow;
    public Image[] pedalLEDGlowImages;
    public ToggleButtonHandler LEDToggle;

    private RenroTorPedal _pedalsInvicta;
    public float h;
    public float s;
    public float v;

    public PedalDeviceHolder deviceHolder;

    public float HsvStart;

    private bool toggleStateLastUpdate = true;
    public float degreesToShow = 10f; // Adjust to show more or fewer colors at a time
    public float ledCycleSpeed = 10f; // Adjust speed of HSV shift
    public float value = 1f; // Full brightness
    public float saturation = 1;
    /// <summary>
    /// Start reallocates this array, so its length matches numberOfLeds even if serialized data
    /// resized it.
    /// </summary>
    public Color[] ledColors = new Color[numberOfLeds];

    const int numberOfLeds = 33;
    public bool useRainbowEffect;

    private void Start()
    {
        // Must happen before anything calls RainbowEffectTest, which writes an index for every
        // LED.
        ledColors = new Color[numberOfLeds];
        colorPickerHSV.AddColorChangedActionCompensated(SetColorDrag);
        colorPickerHSV.AddColorChangedDragEndActionCompensated(SetColorDragEnd);
    }

    public void OnEnable()
    {
        if (deviceHolder == null)
        {
            Debug.LogWarning("Pedal LED Controller - Selected pedal is null");
            return;
        }
        _pedalsInvicta = deviceHolder.selectedPedal;

        // With no pedal or the LED toggle off, the picker is hidden and no colour is loaded.
        if (_pedalsInvicta == null || LEDToggle.GetButtonState() == false)
        {
            colorPickerHSV.pickerObj.SetActive(false);
        }
        else
        {
            if (!colorPickerHSV.pickerObj.activeInHierarchy)
            {
                colorPickerHSV.pickerObj.SetActive(true);
            }

            UpdateUIToMatchPedalColor();
        }
    }

    void UpdateUIToMatchPedalColor()
    {
        Color color = ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(ConverterUtil.ConvertSystemColorToUnityColor(_pedalsInvicta.RGB));

        // Black means the pedal is off, so its colour tells nothing and the saved settings are
        // used instead.
        if (color != Color.black)
        {
            Color.RGBToHSV(color, out float h, out float s, out float v);
            // Scales the brightness into the picker's raw range before the picker is positioned.
            v = NormalizationUtil.GetNormalizedValue(v, colorPickerHSV.rawRangeMin, colorPickerHSV.rawRangeMax);
            colorPickerHSV.SetColorAndPickerPositionFromHSV(new Color(h, s, v), true);
            return;
        }

        // If we start up and the pedal is off, let's load the last settings we had from the player prefs
        h = PlayerPrefs.GetFloat("InvictaPedalLEDHue", 0f);
        s = PlayerPrefs.GetFloat("InvictaPedalLEDSaturation", 0f);
        v = PlayerPrefs.GetFloat("InvictaPedalLEDValue", 0f);

        playerPrefColor = Color.HSVToRGB(h, s, v);

        if(playerPrefColor != Color.black)
        {
            colorPickerHSV.SetColorAndPickerPositionFromHSV(new Color(h, s, v), true);
            return;
        }

        SetDefaultColor();
    }

    public void SetDefaultColor()
    {
        // The default is an LED colour, as the pedals' RGB is: the picker takes it uncompensated.
        Color.RGBToHSV(ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(ConverterUtil.ConvertSystemColorToUnityColor(_pedalsInvicta.DefaultSolidColor)), out float h, out float s, out float v);
        colorPickerHSV.SetColorAndPickerPositionFromHSV(new Color(h,s,v), false);
    }

    public void SetColorDrag(Color color)
    {
        SetColor(color, colorPickerHSV.colorRGB);
    }

    public void SetColorDragEnd(Color color)
    {
        SetColor(color, colorPickerHSV.colorRGB);
    }

    /// <summary>
    /// colorToSet is what the pedal receives; pureColor is what the model, glow and PlayerPrefs
    /// receive. Both drag handlers pass the picker's colorRGB as pureColor.
    /// </summary>
    public void SetColor(Color colorToSet, Color pureColor)
    {
        var colorRGB = ConverterUtil.ConvertUnityColorToSystemColor(colorToSet);
        _pedalsInvicta.LedService.SetRGB(colorRGB);
        deviceHolder.StartSaveCoroutine();

        SetColorOn3DModelandUI(pureColor);
        StartCoroutine(RTT3DCameraUtil.Render1Frame());

        // Black with the toggle off is not saved. Turning the LEDs off then leaves the last real
        // colour for UpdateUIToMatchPedalColor to restore.
        if (pureColor != Color.black || LEDToggle.GetButtonState())
        {
            Color.RGBToHSV(pureColor, out float h, out float s, out float v);
            PlayerPrefs.SetFloat("InvictaPedalLEDHue", h);
            PlayerPrefs.SetFloat("InvictaPedalLEDSaturation", s);
            PlayerPrefs.SetFloat("InvictaPedalLEDValue", v);

            PlayerPrefs.Save();
        }
    }

    private void RainbowEffectTest()
    {
        if (useRainbowEffect == true)
        {
            // Spreads degreesToShow across all LEDs: with 10 degrees and 33 LEDs, each LED's hue
            // is about 0.00084 above the last, so the strip spans 10 degrees of hue.
            float hueStep = degreesToShow / 360f / numberOfLeds;

            for (int i = 0; i < numberOfLeds; i++)
            {
                // HsvStart is in degrees and hue is in 0 to 1, so the start is divided by 360
                // before the per-LED step is added.
                float hue = (HsvStart / 360f) + (hueStep * i);
                if (hue > 1f) hue %= 1f;
                if (hue < 0f) hue = 1f - (Mathf.Abs(hue) % 1f);
                ledColors[i] = Color.HSVToRGB(hue, saturation, value);
            }

            var systemColors = new System.Drawing.Color[numberOfLeds];
            for (int i = 0; i < numberOfLeds; i++)
            {
                systemColors[i] = ConverterUtil.ConvertUnityColorToSystemColor(ledColors[i]);
            }

            // The colours go to the pedal in one call, starting at index 0.
            _pedalsInvicta.LedService.SetArgbColorsSequential(systemColors, 0);

            // Shift HSV offset before next loop
            HsvStart += ledCycleSpeed * Time.deltaTime;
            if(HsvStart > 360f) HsvStart %= 360f;
            // Wraps negative offsets from a negative speed: -30 becomes 330, and 370 wraps to 10
            // on the line above.
            if(HsvStart < 0f) HsvStart = 360f - (Mathf.Abs(HsvStart) % 360f);
        }
    }

    public void SetColorOn3DModelandUI(Color color)
    {
        foreach(var led in pedalLEDrenderer)
        {
            led.material.color = color;
            led.material.SetColor("_EmissionColor", color);
        }

        foreach(var glow in pedalLEDGlow)
        {
            // Keeps each glow material's own alpha, so only its hue and brightness follow the LED.
            glow.material.color = new Color(color.r, color.g, color.b, glow.material.color.a);
            glow.material.SetColor("_EmissionColor", color);
        }

        foreach(var glow in pedalLEDGlowImages)
        {
            glow.color = color;
            glow.material.SetColor("_Tint", color);
        }
    }

    public void SetRainbowEffectState(bool state)
    {
        useRainbowEffect = state;
    }
}
