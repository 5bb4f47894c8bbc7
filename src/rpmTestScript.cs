/*
 * Tests a steering wheel's RPM LEDs from sliders, input fields and a dropdown. Update can sweep an
 * RPM value between rpmActiveMin and blinkLimit. It sends the value to the first connected wheel
 * each frame. The slider and overall-state handlers send directly, with a 5 ms throttle, and the
 * input fields write thresholds into the wheel's LED control service. The RPM LED group and its
 * priorities are sent only when their public methods are called.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.MelteNo.Manager;
using QuavaVex.Utils;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class rpmTestScript : MonoBehaviour
{
    private QuavaVex.MelteNo.Devices.Wheel.RenroTorSteeringWheel _steeringWheel;

    /// <summary>
    /// Step added to or taken from rpmVal on each Update of the automatic sweep.
    /// </summary>
    public float autoRpmChangePerFrame = 0.5f;

    public LED_OVERALL_STATE_TYPE LedOverallState;

    public float blinkLimit = 99.5f;
    public TMPro.TMP_Dropdown dropdownMenuTMP;

    public LEDColorPickerHSV colorPickerHSV;
    public Slider rpmSliderGameData;
    public Slider rpmSlider;

    public TMP_InputField inputFieldBlinkLimit;
    public TMP_InputField inputFieldMinRpmValue;

    private float rpmVal = 80;
    public bool autoRpm;
    public float rpmActiveMin;
    private float rpmDelta;

    private ConcurrentDictionary<KeyShort, SimDataObject<KeyShort>> _gameDataSubscriptions =
        new ConcurrentDictionary<KeyShort, SimDataObject<KeyShort>>();

    private List<LedPriorityHandler<KeyShort>>[] _ledPriorityHandlers =
        new List<LedPriorityHandler<KeyShort>>[15];

    public int framesToSkip = 10;
    private int skippedFrames = 0;
    private System.Type dropdownType;
    private Color RPMColor;
    private bool _gameBufferDirty;
    private byte _bufferIndexesUsed;
    private ushort RPMBlinkRate = 50;

    private Color greenLowIntensity = new Color(0, 0.2f, 0);

    public SteeringWheelRpmLedGroup ledGroup = new SteeringWheelRpmLedGroup();
    public ushort[] rpmGameDataBuffer = new ushort[15];
    private SteeringWheelLedControlService _ledControlService;

    void Awake()
    {
        // Reads the Inspector value, so the sweep starts moving upward at the configured step.
        rpmDelta = autoRpmChangePerFrame;
    }

    void OnEnable()
    {
        var list = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
        _steeringWheel = list.Count > 0 ? list[0] : null;
      
        // Stores the enum type for OnDropdownChanged, which maps indices back to values.
        dropdownType = typeof(LED_OVERALL_STATE_TYPE);
        FillDropdownWithEnum<LED_OVERALL_STATE_TYPE>(dropdownMenuTMP);
        // AddListener runs on every enable.
        dropdownMenuTMP.onValueChanged.AddListener(OnDropdownChanged);
    }

    void Update()
    {
        
        // Keeps the slider minimum equal to rpmActiveMin, allowing a 0.001 difference for float
        // error.
        if (System.Math.Abs(rpmSlider.minValue - rpmActiveMin) > 0.001f)
        { 
            rpmSlider.minValue = rpmActiveMin;
        }
        
        if (autoRpm)
        {
            // Above blinkLimit the direction turns downward, and the sweep pauses framesToSkip
            // frames at that end. Example: with step 0.5 and blinkLimit 99.5, rpmVal climbs from
            // 80 and reaches 100 after 40 frames. It then waits 10 frames and drops to 99.5 on the
            // eleventh.
            if (rpmVal > blinkLimit)
            {
                rpmDelta = -autoRpmChangePerFrame;
                
                if (skippedFrames < framesToSkip)
                {
                    skippedFrames++;
                    return;
                }
                skippedFrames = 0;
            }

            // At or below rpmActiveMin the direction turns upward, with the same pause. The skip
            // counter is shared by both ends.
            if (rpmVal <= rpmActiveMin)
            {
                rpmDelta = autoRpmChangePerFrame;
                
                if (skippedFrames < framesToSkip)
                {
                    skippedFrames++;
                    return;
                }

                skippedFrames = 0;
            }

            // rpmDelta starts upward, so the sweep moves from the 80 start before either bound.
            rpmVal += rpmDelta;
            // Without a connected wheel the sweep runs on and nothing is sent.
            _steeringWheel?.communicationService.SendRPMData(ConverterUtil.ToUshortWithPercent(rpmVal, true, false), true);
        }
    }

    public void OnInputFieldBlinkLimitChanged(string text)
    {
        // Unparsable text becomes -1 after logging. The negative check below then discards it,
        // just as it discards negative input.
        var success = float.TryParse(text, out float val);
        if (success == false)
        {
            val = -1f;
            ErrorInformer.AddErrorMessage("RpmTestScript OnInputFieldBlinkLimitChanged - text could not be parsed");
        }

        if (_steeringWheel == null)
            return;

        if(val < 0)
            return;

        // Changes the wheel's blink threshold in the service. This script's own blinkLimit field
        // is left unchanged.
        _steeringWheel.ledControlService.GamescomJankBlinkLimit = val;
    }
    public void OnInputFieldMinActiveValueChanged(string text)
    {
        var success = float.TryParse(text, out float val);
        if (success == false)
        {
            val = -1f;
            ErrorInformer.AddErrorMessage("RpmTestScript OnInputFieldMinActiveValueChanged - text could not be parsed");
        }

        if (_steeringWheel == null)
            return;
        
        if(val < 0)
            return;

        // Sets the service's minimum active RPM; rpmActiveMin here is unaffected.
        _steeringWheel.ledControlService.GamescomJankRpmActiveMin = val;
    }

    void ColorPickerChanged(Color color)
    {
        if (_steeringWheel is null)
            return;

        // Only the inactive color changes, and the group is then resent as a whole.
        ledGroup.inactiveColor.color = color;
        UpdateRPMGroup();
    }

    private void OnDropdownChanged(int index)
    {
        if (_steeringWheel is null)
            return;

        // Enum.GetValues and Enum.GetNames both order members by value, so the index selects the
        // same member the dropdown shows.
        var values = System.Enum.GetValues(dropdownType).Cast<LED_OVERALL_STATE_TYPE>().ToArray();
        LedOverallState = values[index];
    }

    public void OnSliderValueChanged(float val)
    {
        // Slider moves within 5 ms of the last packet are dropped, not queued. The timer is shared
        // with OnSetLedOverallState, so each can hold back the other.
        if (Time.time - timeLastPacket > 0.005f)
        {
            ushort rpmValue = ConverterUtil.ToUshortWithPercent(val, true, false);

            _steeringWheel?.communicationService.SendRPMData(rpmValue, true);

            timeLastPacket = Time.time;
            lastVal = val;
        }
    }

    public void OnRPMBlinkSliderChanged(float val)
    {
        if (_steeringWheel is null)
            return;

        // The float slider value is truncated to whole milliseconds.
        ledGroup.blinkRateMs = (ushort)val;
        UpdateRPMGroup();
    }

    private void UpdateRPMGroup()
    {
        _steeringWheel?.communicationService.SetLedGroupWithAction(ledGroup);
    }

    public void SendRpmLedValues()
    {
        // The cast throws at runtime if ledGroup.Leds is not a SteeringWheelRpmLed sequence.
        _steeringWheel?.communicationService.SetRpmLedsWithAction((IEnumerable<SteeringWheelRpmLed>)ledGroup.Leds);
    }

    public void SendRpmPriorities()
    {
        // Sends the group's per-LED priorities, separate from the group settings that
        // UpdateRPMGroup sends.
        _steeringWheel?.communicationService.SetLedsPrioritiesWithAction(ledGroup.Leds);
    }


    private float timeLastPacket;
    private float lastVal;

    public void OnSetLedOverallState()
    {
        if (Time.time - timeLastPacket > 0.005f)
        {
            timeLastPacket = Time.time;
            _steeringWheel?.communicationService.SetGlobalLedStateWithAction(LedOverallState);
            // Sets the override flag only after the state is sent and only if a wheel exists.
            if (_steeringWheel != null)
                _steeringWheel.ledControlService.GamescomJankDebugLedStateOverride = true;
        }
    }

    public static void FillDropdownWithEnum<T>(TMPro.TMP_Dropdown dropdownMenu)
        where T : System.Enum
    {
        // Replaces any existing options with the enum's member names, in value order.
        dropdownMenu.ClearOptions();
        List<string> namesList = System.Enum.GetNames(typeof(T)).ToList();
        dropdownMenu.AddOptions(namesList);
    }
    
}
