namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;
    using UnityEngine;

    /// <summary>
    /// A toggle bound to one device setting. SetToggleValue shows a value read from the device
    /// without running the actions, so only a click reaches the device.
    /// </summary>
    public class ToggleButtonDataHandler : MonoBehaviour
    {
        public ToggleButtonHandler toggleButton;

        /// <summary>
        /// Enabled while the toggle is locked; it blocks the toggle underneath.
        /// </summary>
        public CanvasGroup lockCanvasGroup;

        public void SetToggleValue(bool value)
        {
            toggleButton.SetButtonState(value, true);
        }

        public bool GetToggleValue()
        {
            return toggleButton.GetButtonState();
        }

        public void AddToggleButtonDelegate(Action<bool> action)
        {
            toggleButton.AddToToggleButtonDelegate(action);
        }

        public void SetToggleActiveState(bool active)
        {
            lockCanvasGroup.enabled = !active;
        }
    }
}
