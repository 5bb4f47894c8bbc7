using QuavaVex.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Holds one clutch paddle's last reported input and its configured mode and bite point. Every
    /// setter returns true only when the stored value changes, so callers can skip work on repeated
    /// reports.
    /// </summary>
    public class ClutchPaddle
    {
        #region Variables

        /// <summary>
        /// Reported as connected until a different state is set.
        /// </summary>
        private ANALOG_CONNECTION _connectionState = ANALOG_CONNECTION.CONNECTED;

        // Values from HID interrupt values
        public ushort hidValue = 0;
        public bool buttonPressed = false;

        // Configured values
        private WheelPaddleMode _mode;
        private byte _bitePoint;

        #endregion

        #region Getters and setters

        public WheelPaddleMode Mode => _mode;

        public byte BitePoint => _bitePoint;

        public ANALOG_CONNECTION ConnectionState => _connectionState;

        #endregion

        #region Wheel paddle mode
        /*
         * 0 = Combined Mode Total pedal angle in left and right can only go total 1000 
         * 1 = Split Mode each pedal can rotate independently
         * 2 = Button Mode
         */
        public enum WheelPaddleMode : byte
        {
            Combined = 0x00,
            Split = 0x01,
            Button = 0x02,
        }
        #endregion

        #region Get and set methods

        /// <summary>
        /// Sets the HID input value of the paddle
        /// </summary>
        /// <param name="val">Value from the HID report</param>
        /// <returns>True when the value changed</returns>
        public bool SetInputValues(ushort val)
        {
            var updated = false;
            // An equal value leaves the state untouched and returns false.
            if (val != hidValue)
            {
                hidValue = val;
                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// Sets the wheel paddle mode
        /// </summary>
        /// <param name="modeVal"></param>
        public bool SetMode(WheelPaddleMode modeVal)
        {
            var updated = false;
            if (_mode != modeVal)
            {
                _mode = modeVal;
                updated = true;
            }

            return updated;
        }

        public bool SetBitePoint(byte bitePoint)
        {
            var updated = false;
            if (_bitePoint != bitePoint)
            {
                _bitePoint = bitePoint;
                updated = true;
            }

            return updated;
        }

        public bool SetButtonPressed(bool pressed)
        {
            var updated = false;
            if (buttonPressed != pressed)
            {
                buttonPressed = pressed;
                updated = true;
            }

            return updated;
        }

        public bool SetConnectionState(ANALOG_CONNECTION state)
        {
            var updated = false;
            if (_connectionState != state)
            {
                _connectionState = state;
                updated = true;
            }

            return updated;
        }

        #endregion
    }
}
