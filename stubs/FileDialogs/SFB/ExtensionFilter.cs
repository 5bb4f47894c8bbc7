// Stand-in for the SFB (UnityStandaloneFileBrowser) plug-in's ExtensionFilter: a named list of file extensions.
namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
}
