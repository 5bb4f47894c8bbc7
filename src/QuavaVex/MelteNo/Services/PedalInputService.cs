namespace QuavaVex.MelteNo.Services
{
    using Assets.Race_Hub_Scripts.MelteNo.DataObjects;
    using QuavaVex.MelteNo.Devices.Pedals;
    using UnityEngine;

    /// <summary>
    /// The pedals' live input as the pedals process it, shown in the calibration bars: while enabled
    /// it asks the selected pedals for their analog inputs every interval (once the last request is
    /// answered). Each bar's transparent slider follows the pin's raw input, its main slider the
    /// calibrated input, both from 0 to 1.
    /// </summary>
    public class PedalInputService : MonoBehaviour
    {
        /// <summary>
        /// One bar per pin, in the order of PedalPin.
        /// </summary>
        public BarCalibrationVertical[] calibrationBars;

        public float interval = 0.1f;

        private RenroTorPedal pedal;
        private PedalInputHolder[] latestInputs;
        private float nextRequest;

        private void OnDisable()
        {
            if (pedal != null)
            {
                pedal.propertyChangedEvent -= OnPropertyChanged;
            }
            pedal = null;
        }

        /// <summary>
        /// Follows the holder's selection, which may change after this is enabled.
        /// </summary>
        private void Update()
        {
            if (PedalDeviceHolder.instance?.selectedPedal != pedal)
            {
                OnDisable();
                pedal = PedalDeviceHolder.instance.selectedPedal;
                if (pedal == null)
                {
                    return;
                }
                pedal.propertyChangedEvent += OnPropertyChanged;
            }
            if (pedal == null)
            {
                return;
            }

            var inputs = System.Threading.Interlocked.Exchange(ref latestInputs, null);
            for (int pin = 0; inputs != null && pin < calibrationBars.Length && pin < inputs.Length; pin++)
            {
                calibrationBars[pin].SliderTransparent.value = inputs[pin].raw / (float)ushort.MaxValue;
                calibrationBars[pin].SliderMain.value = inputs[pin].calibrated / (float)ushort.MaxValue;
            }

            if (Time.time >= nextRequest && pedal.connected && pedal.SafeFileHandleDAO.IsQueueEmptyAndTasksDone())
            {
                nextRequest = Time.time + interval;
                pedal.analogService.GetAnalogInputs();
            }
        }

        /// <summary>
        /// On the pedals' thread: only keeps the inputs for Update.
        /// </summary>
        private void OnPropertyChanged(object sender, DevicePropertyEventArgs args)
        {
            if (args.property == DevicePropertyEventType.AnalogInput)
            {
                latestInputs = (PedalInputHolder[])args.value;
            }
        }
    }
}
