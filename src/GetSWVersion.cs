/*
 * Builds the version label from SoftwareUpdateService and appends markers in a fixed order: DEV
 * for debug player builds, then the release stage, then a not-for-distribution line for any
 * non-RELEASE type. For example, BETA in a debug player reads "<version> DEV BETA" followed by
 * that line. It also keeps a single instance. In the editor, every deserialization writes
 * versionType to an XML settings file under Assets/PostBuildData.
 */
using System.IO;
using System.Xml.Linq;
using QuavaVex.Services.SoftwareUpdate;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class GetSWVersion : MonoBehaviour, ISerializationCallbackReceiver
{
    private static string defaultDirectoryPath = "";
    private static string postBuildDirectoryName = "\\PostBuildData";
    private static readonly string fileNamePostBuildSettings = "\\PostBuild Settings.xml";
    private const string SettingsXMLRootName = "PostBuildSettings";
    
    public Text versionLabel;
    public SWVersionType versionType;
    private bool notForPublicUse;

    private static GetSWVersion _instance;

    public static GetSWVersion Instance => _instance;

    void SingletonInstanceCheck()
    {
        // A later duplicate destroys its whole GameObject. The instance is claimed in Start, not
        // Awake.
        if (_instance != null && _instance != this)
        { 
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
    }
    
    void Start()
    {
        SingletonInstanceCheck();

        // Non-release types ask for the detailed presentable string.
        if(versionType != SWVersionType.RELEASE)
        {
            versionLabel.text = SoftwareUpdateService.GetCurrentVersionPresentableString(true);
            notForPublicUse = true;
        }
        else
        {
            versionLabel.text = SoftwareUpdateService.GetCurrentVersionPresentableString(false);
        }

        if (Debug.isDebugBuild && !Application.isEditor)
        {
            versionLabel.text += " DEV";
        }

        // RELEASE has no case, so it gets no stage suffix.
        switch (versionType)
        {
            case SWVersionType.PREALPHA:
                versionLabel.text += " PRE-ALPHA";
                break;
            case SWVersionType.ALPHA:
                versionLabel.text += " ALPHA";
                break;
            case SWVersionType.BETA:
                versionLabel.text += " BETA";
                break;
            case SWVersionType.RELEASECANDIDATE:
                versionLabel.text += " RELEASE CANDIDATE";
                break;
            case SWVersionType.DEVTEST:
                versionLabel.text += " DEV TEST";
                break;
            case SWVersionType.USERTEST:
                versionLabel.text += " USER TEST";
                break;
        }

        if (notForPublicUse)
        {
            versionLabel.text += "\nNOT FOR DISTRIBUTION";
        }
    }

    public void OnBeforeSerialize() {}

    public void OnAfterDeserialize()
    {
        // Players skip this; only the editor writes the settings file.
        if(!Application.isEditor)
            return;

        BuildPostBuildXml();
    }

    private void BuildPostBuildXml()
    {

        // Built from the current working directory with backslash separators.
        defaultDirectoryPath = Directory.GetCurrentDirectory() + $"\\Assets\\PostBuildData";
      
        if (!Directory.Exists(defaultDirectoryPath))
        {
            Directory.CreateDirectory(defaultDirectoryPath);
        }
        
        var settings = new XDocument();
        // The enum is written by name, e.g.
        // <PostBuildSettings><versionType>BETA</versionType></PostBuildSettings>.
        var root = new XElement(SettingsXMLRootName, new XElement("versionType", versionType));
        settings.Add(root);

        // StreamWriter replaces any existing file.
        using (TextWriter writer = new StreamWriter(defaultDirectoryPath + fileNamePostBuildSettings))
        {
            settings.Save(writer);
        }
    }
}
