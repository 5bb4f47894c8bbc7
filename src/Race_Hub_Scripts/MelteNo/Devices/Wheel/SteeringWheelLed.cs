/*
 * Base for one wheel LED: it holds the LED's priority entries, and subclasses serialize them into
 * a USB command sized by bufferSize.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
        public abstract class SteeringWheelLed : ISteeringWheelLed 
        {
                #region Priorities
                        
                public LedPriority[] priorities;

                #endregion
                
                
                public abstract byte[] ToPrioritiesUsbCommand(uint bufferSize);
        }
}
