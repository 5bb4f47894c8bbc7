/// <summary>
/// Where a Codemasters game keeps its device list (relative to the game folder), and the device in
/// it whose entry is copied for a wheelbase the game does not know.
/// </summary>
public class CodemastersDeviceConfig
{
    public string pathToDeviceDefines;
    public string existingDeviceToCopyName;

    public CodemastersDeviceConfig(string pathToDeviceDefines, string existingDeviceToCopyName)
    {
        this.pathToDeviceDefines = pathToDeviceDefines;
        this.existingDeviceToCopyName = existingDeviceToCopyName;
    }
}
