namespace QuavaVex.MelteNo.Services
{
    /// <summary>
    /// The pedals' live input. PedalDeviceHolder holds a reference to it; nothing calls it yet,
    /// since the panel reads the pedal axes through the Input System.
    /// </summary>
    public class PedalInputService
    {
    }
}
