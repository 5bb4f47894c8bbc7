/*
 * Drives the on-screen pedal model from three Input System axes stored in myVar (clutch), myVar2
 * (brake) and myVar3 (throttle). Update compares each axis with its last forwarded copy and raises
 * OnVariableChange for one changed axis. The handler freezes the named animation clip at that
 * value and mirrors all three axes onto the sliders. In OnEnable it attaches to the first
 * connected pedal, whose events store the brake calibration maximum and the LED colour that Update
 * writes to the material each frame.
 */
using UnityEngine;
using QuavaVex.MelteNo;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.MelteNo.Manager;
using UnityEngine.InputSystem;
using UnityEngine.UI;
//script that is used for the in engine controlling of the new pedal assets (line chart axis, slider axis and shaft axis)

public class GetAxis : MonoBehaviour
{

    public Slider clutchS;
    public Slider speederS;
    public Slider brakeS;

    public float floatnow;

    
    public delegate void OnVariableChangeDelegate(float clutch, float brake, float throttle, string aniname);

    /// <summary>
    /// The m_ fields hold the last value forwarded for each axis, so an event fires only on change.
    /// </summary>
    private float m_MyVar = 0;
    public float myVar = 0;

    private float m_MyVar2 = 0;
    public float myVar2 = 0;

    private float m_MyVar3 = 0;
    public float myVar3 = 0;
    public float speed = 1;

    public int BrakeCalibrationMax = -1;

    public event OnVariableChangeDelegate OnVariableChange;


    void OnEnable()
    {
        // Only the first pedal found is used; break stops the search.
        foreach (var value in GlobalDeviceManager.ConnectedMelteNo.Values)
        {
            //active pedal search
            if (value.GetSupportedDeviceType() == SimDeviceType.Pedal)
            {
                _pedalsInvicta = (RenroTorPedal)value;
                _pedalsInvicta.propertyChangedEvent += OnDevicePropertyEvent;
                Mathf.Clamp(58842.894531f, 0.0f, 65535f);
                HSVcolor = Color.HSVToRGB(0.34f, 1, 1);
                break;
            }

        }

        GlobalDeviceManager.DeviceChangedEvent += OnDeviceAddedEvent;
    }

    void Start()
    {
        OnVariableChange += VariableChangeHandler;
    }

    void Update()
    {
       
        // Only one axis is forwarded per frame. If clutch and brake change in the same frame, the
        // brake goes out next frame because m_MyVar2 still differs.
        if (myVar != m_MyVar && OnVariableChange != null) 
        {
            m_MyVar = myVar;
            OnVariableChange.Invoke(myVar, 0, 0, "clutch-pin");
        }

        else if (myVar2 != m_MyVar2 && OnVariableChange != null)
        {
            m_MyVar2 = myVar2;
            OnVariableChange.Invoke(0, myVar2, 0, "brake-pin");
        }

        else if (myVar3 != m_MyVar3 && OnVariableChange != null)
        {
            m_MyVar3 = myVar3;
            OnVariableChange.Invoke(0, 0, myVar3, "speeder-pin");
        }

        // The hue advances by RGBFadeTimeScaler/360 per frame and wraps to 0 after reaching 1.
        // With a scaler of 1, one cycle takes 360 frames regardless of frame time.
        if (hue < 1)
        {
        hue += (1f/360f)*RGBFadeTimeScaler;
        }
        else
        {
            hue = 0;
        }

        HSVcolor = Color.HSVToRGB(hue, saturation, 1);

        //material data for my 3D Slider Led
        LEDMaterial.color = LEDcolor;

    }

    private void VariableChangeHandler(float clutch, float brake, float throttle, string aniname)
    {
        // Requires an Animation component holding clips named clutch-pin, brake-pin and
        // speeder-pin.
        anim = GetComponent<Animation>();


        anim.Play(aniname);
        // Speed 0 stops the clip from running, so the normalizedTime below sets the pose directly
        // from the axis value.
        anim[aniname].speed = 0f;

        if(aniname == "speeder-pin")
        {
           floatnow = throttle;
        }
        else if(aniname == "clutch-pin")
        {
            floatnow = clutch;
        }
        else if(aniname == "brake-pin")
        {
            floatnow = brake;
        }


        anim[aniname].normalizedTime = floatnow;


        // The two axes not named in the event arrive as 0, so the sliders take the stored values.
        clutchS.value = myVar;
        speederS.value = myVar3;
        brakeS.value = myVar2;

    }

    public void OnThrottle(InputValue value)
    {
        // Only stores the value; Update detects the change and forwards it.
        myVar3 = value.Get<float>();
    }

    public void OnBrake(InputValue value)
    {
        myVar2 = value.Get<float>();
    }

    public void OnClutch(InputValue value) 
    {
        myVar = value.Get<float>();
    }

    private void OnDevicePropertyEvent(object sender, DevicePropertyEventArgs args)
    {   
        
        //active pedal handling
        if (args.pin == 1 && args.property == DevicePropertyEventType.CalibrationMax)
        {
            // Pin 1 is the brake; its CalibrationMax event stores the calibration maximum.
            BrakeCalibrationMax = (int)args.value;
        }



        if (args.property is DevicePropertyEventType.RGB)
        //led wheel turning bits
        { 
            // Expects args.value to box a System.Drawing.Color for RGB events.
            systemColor = (System.Drawing.Color)args.value;
            // Byte channels are scaled to the 0–1 range, e.g. 255 gives 1.0 and 128 gives about
            // 0.502.
            LEDcolor = new Color((float)systemColor.R/255, (float)systemColor.G/255, (float)systemColor.B/255);
        }
    }
    
    private void OnDeviceAddedEvent(object sender, DeviceChangedEventArgs args)
    {
        Debug.Log($"Received device changed event - type: {args.eventType} device type: {args.deviceIdentifier.DeviceType}");
    }


    



    











    public  Material LEDMaterial;
    RenroTorPedal _pedalsInvicta;

    Color LEDcolor;
    Color HSVcolor;
    float hue;
    System.Drawing.Color systemColor;

    public float saturation;
    public float RGBFadeTimeScaler;

    Animation anim;
}
