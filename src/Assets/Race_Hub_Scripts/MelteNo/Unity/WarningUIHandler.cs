namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// A warning area that shows one warning at a time.
    /// </summary>
    public class WarningUIHandler : MonoBehaviour
    {
        public GameObject warningObject;
        public TMP_Text warningTitleText;
        public TMP_Text warningContentText;

        /// <summary>
        /// Both texts are set before the object is shown, so it never appears with the previous
        /// warning's text; a new call replaces it.
        /// </summary>
        public void WarningEnable<T>(WarningUIObject<T> warningUIObject) where T : Enum
        {
            warningTitleText.text = warningUIObject.warningTitle.GetLocalizedString();
            warningContentText.text = warningUIObject.warningContent.GetLocalizedString(warningUIObject.ErrorId);
            warningObject.SetActive(true);
        }

        public void WarningDisable()
        {
            warningObject.SetActive(false);
        }
    }
}
