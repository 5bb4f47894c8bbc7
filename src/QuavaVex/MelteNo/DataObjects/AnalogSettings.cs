namespace QuavaVex.MelteNo.DataObjects
{
    /// <summary>
    /// The analog settings of a device, one pin for each analog input, indexed like PedalPin.
    /// </summary>
    public class AnalogSettings
    {
        public AnalogPin[] AnalogPins;
        public int AnalogSensitivity;

        public AnalogSettings(int numberOfAnalogPins)
        {
            AnalogPins = new AnalogPin[numberOfAnalogPins];
            for (int i = 0; i < numberOfAnalogPins; i++)
            {
                AnalogPins[i] = new AnalogPin();
            }
        }
    }
}
