/// <summary>
/// Declares the shared value sets that UI and device code pass around: button, radio and window
/// states, colour style slots and hover or click offsets, content panel kinds, device and property
/// change kinds, dialog and fade kinds, number formatting choices, pedal pins, normalization
/// ranges, selector inputs and wheel button types. It also holds one interface with two save calls
/// and a constant version string. Where a member has an explicit number, code that casts or stores
/// these enums as integers depends on that number, not on the declaration order.
/// </summary>
public enum ButtonState
{
    NORMAL,
    PRESSED,
    HIGHLIGHTED,
    SELECTED,
    DISABLED
}

public enum ColorStyleNames
{
    PRIMARY,
    PRIMARYBACKGROUND,
    PRIMARYTRANSPARENT,
    SECONDARY,
    SECONDARYBACKGROUND,
    SECONDARYTRANSPARENT,
    ACCENT,
    ACCENTBACKGROUND,
    TEXTNORMAL,
    TEXTHIGHLIGHT,
    TEXTSUBTLE,
    TEXTBLACK,
    BORDERNORMAL,
    BORDERSUBTLE,
    BORDERBLACK,
    BACKGROUND,
    BACKGROUNDSECONDARY,
    BORDERSURFACE,
    FULLTRANSPARENT,
    LEDDEFAULTORANGE,
    SLIDERGRADIENTDARK,
    SLIDERGRADIENTLIGHT,
    BSTRANSPARENT,
    INFONORMAL,
    INFOERRORMINOR,
    INFOERRORSEVERE,
    INFOCONFIRMATION,
    BACKGROUNDFADE
}

public enum ColorStyleOffsets
{
    NONE,
    BUTTONHOVEROFFSET,
    BUTTONCLICKOFFSET,
    BUTTONHOVEROFFSETLINEAR,
    BUTTONCLICKOFFSETLINEAR
}

/// <summary>
/// Device panels sit at 0 to 2 and the other panels at 996 to 1000. Unity serializes enums by their
/// integer, so changing a number changes what saved data points to.
/// </summary>
[System.Serializable]
public enum ContentPanelType
{
    DEVICEPEDAL = 0,
    DEVICEWHEELBASE = 1,
    DEVICESTEERINGWHEEL = 2,
    SETTINGS = 996,
    DEVPLAYGROUND = 997,
    BRAKETRAINER = 998,
    DEBUG = 999,
    NONE = 1000
}

public enum DeviceChangedEventType
{
    Added,
    Removed
}

public enum DevicePropertyEventType
{
    CalibrationMax,
    CalibrationMin,
    DeadzoneMax,
    DeadzoneMin,
    DeadzoneMaxPercent,
    DeadzoneMinPercent,
    CalibrationsAndDeadzones,
    RGB,
    ClutchConnection,
    ResponseCurve,
    ResponseCurveActive,
    AnalogInput
}

public enum DialogType
{
    Notification,
    Confirmation,
    UserAsk,
    EnterText,
    WarningUserAsk
}

/// <summary>
/// Values are implicit 0, 1 and 2. The type is serializable, so reordering members changes the
/// meaning of stored values.
/// </summary>
[System.Serializable]
public enum DriveType
{
    RearWheelDrive,
    FrontWheelDrive,
    AllWheelDrive
}

public enum FadeType
{
    FadeIn,
    FadeOut
}

public enum GameSettingType
{
    NoSetup,
    PortSetup,
    PluginSetup,
    ManualSetup,
    GameNotDetected
}

public enum GraphMathType
{
    Linear,
    Exponential,
    ExponentialInverse
}

public enum GraphicsMode
{
    lowImpact,
    normal
}

public interface IGeneralFunctionsServicePIC
{
    void SaveAnalogSettings();
    void SaveAllSettings();
}

public enum LEDSelectorVariantType
{
    LEFT,
    CENTER,
    RIGHT,
    OFF
}

public static class MaterialUIVersion
{
    public const string currentVersion = "0.2.61";
}

public enum NormalizationType
{
    ZEROTOONE,
    MINUSONETOONE
}

public enum NumberToStringBehavior
{
    NONE,
    NODECIMALS,
    ONEDECIMAL,
    TWODECIMALS
}

public enum NumberToStringRounded
{
    NOTROUNDED,
    ROUNDED
}

public enum PedalPin
{
    Throttle,
    Brake,
    Clutch
}

/// <summary>
/// Values are out of declaration order. Each integer from 0 to 17 is used once, so for example
/// _0TO10 is 11 while the next member _0TO11 is 5. Map by name or by these numbers, never by
/// position.
/// </summary>
public enum PresetNormalizationRange
{
    UINT8BIT = 0,
    UINT16BIT = 1,
    SINT8BIT = 2,
    SINT16BIT = 3,
    _0TO2 = 4,
    _0TO10 = 11,
    _0TO11 = 5,
    _0TO20 = 13,
    _0TO70 = 6,
    _0TO100 = 7,
    _0TO1000 = 8,
    _0TO9500 = 9,
    _100TO9500 = 17,
    _1TO100 = 16,
    _10TO100 = 14,
    _180TO1440 = 10,
    _NEG30TO30 = 15,
    _NEG90TO90 = 12
}

public enum RaceHubSettingsBool
{
    WheelbaseAutoEnableHighTorque
}

public enum RadioButtonState
{
    ON,
    OFF
}

public enum RadioButtonTextPosition
{
    LEFT,
    RIGHT,
    OFF
}

public enum SWVersionType
{
    DEVTEST,
    USERTEST,
    PREALPHA,
    ALPHA,
    BETA,
    RELEASECANDIDATE,
    RELEASE
}

/// <summary>
/// Members start at 1, so default(SafetySliderSetting), which is 0, matches no name.
/// </summary>
public enum SafetySliderSetting
{
    HandsOffSensitivity = 1,
    AutomaticCenteringStrength = 2
}

/// <summary>
/// Numbers group by hundreds: positions 0 to 11, buttons at 100 and 101, directions at 200 to 203,
/// turns at 300 and 301, and analog at 400. A default value is POSITION0.
/// </summary>
public enum SelectorIndicatorIdentifierInput
{
    BUTTON = 100,
    BUTTON2 = 101,
    UP = 200,
    RIGHT = 201,
    DOWN = 202,
    LEFT = 203,
    TURNRIGHT = 300,
    TURNLEFT = 301,
    POSITION0 = 0,
    POSITION1 = 1,
    POSITION2 = 2,
    POSITION3 = 3,
    POSITION4 = 4,
    POSITION5 = 5,
    POSITION6 = 6,
    POSITION7 = 7,
    POSITION8 = 8,
    POSITION9 = 9,
    POSITION10 = 10,
    POSITION11 = 11,
    ANALOG = 400
}

public enum SensorType
{
    Hall,
    Pressure,
    Potentiometer
}

public enum SettingExplainerInputType
{
    SLIDER,
    TOGGLEBUTTON
}

public enum ShiftLightDropdownSettings
{
    LEFTTORIGHT,
    CENTERTOSIDE,
    SIDETOCENTER
}

public enum SliderHandleType
{
    STANDARD,
    SQUARE,
    ARROWUPORLEFT,
    ARROWDOWNORRIGHT,
    ARROWBOTH
}

public enum SteeringWheelButtonModes
{
    Constant,
    WhilePressing
}

public enum SteeringWheelClutchSetupVariations
{
    None,
    Both,
    Right,
    Left
}

public enum ToolTipBehavior
{
    DEFAULT
}

/// <summary>
/// Known types run from 0 to 7, with NONE set apart at 999.
/// </summary>
public enum WheelButtonType
{
    BUTTON = 0,
    ROTARY = 1,
    PADDLE = 2,
    ROCKERSWITCH = 3,
    PADDLEANALOG = 4,
    THUMBENCODER = 5,
    KINKYSWITCH = 6,
    PADDLEBUTTON = 7,
    NONE = 999
}

public enum WheelbaseErrorTypes
{
    NONE
}

public enum WheelbasePanelMenuType
{
    CenterCalibration,
    Torque,
    LED,
    Safety,
    Notifications,
    Debug
}

public enum WindowMode
{
    MINIMIZED,
    NORMAL,
    MAXIMIZED,
    NONE
}
