namespace MenuHandling
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// The pedals' LED settings menu button, which is only usable for pedals with LEDs.
    /// </summary>
    public class PedalLedSettingsHandler : MonoBehaviour
    {
        public Button ledSettingsButton;

        private static PedalLedSettingsHandler _instance;

        private void Awake()
        {
            _instance = this;
        }

        public static void SetButtonState(bool state)
        {
            if (_instance == null)
            {
                return;
            }
            _instance.ledSettingsButton.interactable = state;
        }
    }
}
