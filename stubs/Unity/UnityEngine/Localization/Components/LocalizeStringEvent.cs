// Part of the engine stand-in (stubs/Unity): LocalizeStringEvent, which shows a LocalizedString in its object's text.
using UnityEngine.UI;

namespace UnityEngine.Localization.Components
{
    // Shows its string in the text component on the same object, on enable and when refreshed.
    public class LocalizeStringEvent : MonoBehaviour
    {
        LocalizedString stringReference = new LocalizedString();

        public LocalizedString StringReference
        {
            set
            {
                stringReference = value;
                if (isActiveAndEnabled) RefreshString();
            }
        }

        public void RefreshString()
        {
            string s = stringReference?.GetLocalizedString() ?? "";
            var tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null) tmp.text = s;
            var text = GetComponent<Text>();
            if (text != null) text.text = s;
        }

        void OnEnable() => RefreshString();
    }
}
