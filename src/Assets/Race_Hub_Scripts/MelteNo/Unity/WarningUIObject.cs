namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;
    using UnityEngine.Localization;

    /// <summary>
    /// The warning shown for one device status or fault bit. ErrorId is set when the warning is
    /// shown and passed to the content text.
    /// </summary>
    [Serializable]
    public class WarningUIObject<T> where T : Enum
    {
        public T warningIdentifier;
        public LocalizedString warningTitle;
        public LocalizedString warningContent;

        public uint ErrorId { get; set; }
    }
}
