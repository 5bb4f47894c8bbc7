namespace Assets.Race_Hub_Scripts.MelteNo.Unity
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Shows the wheel's rotation for centre calibration: the wheel graphic turns.
    /// </summary>
    [Serializable]
    public class CenterCalibrationHandler
    {
        public Transform wheelGraphic;

        /// <summary>
        /// The HID X axis is centred at 0x8000 and its ends are the ends of the rotation range, so
        /// with a 900 degree range 0xC000 is 225 degrees to the right.
        /// </summary>
        public void SetWheelRotation(int rotationInput, int maxAngle)
        {
            float angle = (rotationInput - 0x8000) / (float)0x8000 * maxAngle / 2f;
            wheelGraphic.localEulerAngles = new Vector3(0f, 0f, -angle);
        }
    }
}
