using System;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.Services.USBHandler;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;

namespace QuavaVex.Services.DAO
{
    public partial class SteeringWheelCommunicationService
    {
        /// <summary>
        /// Reads the wheel's status: the LED state and the connection of both clutch paddles. The
        /// change event fires when a paddle's connection changed.
        /// </summary>
        private void GetStatusPacket()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE()
                { UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_GET_STATUS };
            // The header is serialized into a full DAO.BufferSize packet.
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer, DeviceCollection.General, 0u);
            // Byte 0 of the result is the communication result; the payload starts at byte 1.
            if (result[0] != (byte)USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                ErrorInformer.AddMessageWithTrace($"GetStatusPacket - communication was not successful. Result is {(CommunicationResult)result[0]}", Environment.StackTrace);
                return;
            }

            var status = result.Deserialize<USB_GET_STATUS_RESP_TYPE>(1);
            _steeringWheel.LedOverallState = status.LedOverallState;

            var clutchPaddles = _steeringWheel.InputHolder.GetClutchPaddles();
            // Both calls run before the test. Folding them into one || would skip the right paddle
            // whenever the left one changed.
            var leftWasChanged = clutchPaddles[0].SetConnectionState(status.ClutchConnectionLeft);
            var rightWasChanged = clutchPaddles[1].SetConnectionState(status.ClutchConnectionRight);
            if (leftWasChanged || rightWasChanged)
            {
                // A single event covers a change on either paddle or both.
                _steeringWheel.OnInputHolderChangedEvent(_steeringWheel.InputHolder);
            }
        }

        /// <summary>
        /// Sends the values of one sim data buffer for its LED group, each value big-endian as in
        /// SendRPMData. The buffer counts as sent from the moment its values are taken.
        /// </summary>
        private void SendSimDataBuffer(SteeringWheelSimDataBuffer simDataBuffer)
        {
            LED_COMMANDS_ENUM ledCommand;
            switch (simDataBuffer.LedGroupType)
            {
                case SteeringWheelLedGroupType.RPM:
                    ledCommand = LED_COMMANDS_ENUM.USB_LED_RPM_DEPENDENCY_DATA;
                    break;
                case SteeringWheelLedGroupType.Flag:
                    ledCommand = LED_COMMANDS_ENUM.USB_LED_FLAG_DEPENDENCY_DATA;
                    break;
                case SteeringWheelLedGroupType.PushButton:
                    ledCommand = LED_COMMANDS_ENUM.USB_LED_PUSH_BUTTON_DEPENDENCY_DATA;
                    break;
                default:
                    ErrorInformer.AddMessageWithTrace($"SendSimDataBuffer - no sim data buffer for led group {simDataBuffer.LedGroupType}", Environment.StackTrace);
                    return;
            }

            // The flag is cleared before sending and is not set back on failure, so a failed
            // buffer is not retried by this method.
            simDataBuffer.dirty = false;
            var values = simDataBuffer.SimDataBuffer;

            byte[] buffer = new byte[DAO.BufferSize];
            buffer[0] = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL;
            buffer[1] = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC;
            buffer[2] = (byte)ledCommand;
            // Each value is written big-endian from byte 3: 0x1234 at i = 0 gives buffer[3] = 0x12
            // and buffer[4] = 0x34. Only bits 0 to 15 are sent. The buffer must hold 3 + 2 ×
            // values.Length bytes or the loop throws.
            for (int i = 0; i < values.Length; i++)
            {
                buffer[3 + 2 * i] = (byte)((values[i] >> 8) & 0xff);
                buffer[4 + 2 * i] = (byte)(values[i] & 0xff);
            }

            var result = DAO.SendDataWithReturn(buffer);
            if (result == null || result[0] != (byte)USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                ErrorInformer.AddMessageWithTrace("SteeringWheelCommunicationService - error while sending sim data buffer", Environment.StackTrace);
            }
        }
    }
}
