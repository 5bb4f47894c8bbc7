/*
 * Turns steering-wheel requests into USB command packets, sends them through the DAO and writes
 * the replies back onto the RenroTorSteeringWheel model. Most public methods wrap a private worker
 * in a lambda and hand it to DAO.AddToQueue or DAO.AddToUniqueReplacementQueue. The packet is
 * therefore built and sent later, when the DAO runs the queued action. The ...Directly methods and
 * GetLedOverallState send on the calling thread instead. Each worker serializes a header struct,
 * sends it, and reads byte 0 of the reply as a status, either an echo of the general collection or
 * the success code. On success the matching model field is set or a change event is raised, and
 * most workers log failures to ErrorInformer with a stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuavaVex.MelteNo.Devices;
using QuavaVex.MelteNo.Devices.Wheel;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.Services.USBHandler;
using QuavaVex.Utils;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Handles all communication between unity scripts and the steering wheel.
    /// Serializes and sends data out of structs based testscripts and deserializes data and feeds to unity scripts.
    /// The communication is done on a queue to prevent slow unity main thread. Android is sensitive to threading.
    /// </summary>
    public partial class SteeringWheelCommunicationService
    {
        /// <summary>
        /// The transport every method goes through: it owns the action queues and the buffer size
        /// used for serialization, and it performs the actual send calls.
        /// </summary>
        private SafeFileHandleDAOExtended DAO;

        /// <summary>
        /// Model of the wheel that replies are written into; workers set its fields and raise its
        /// InputHolder change event after successful commands.
        /// </summary>
        private RenroTorSteeringWheel _steeringWheel;

        public SteeringWheelCommunicationService(SafeFileHandleDAOExtended dao, RenroTorSteeringWheel steeringWheel)
        {
            DAO = dao;
            _steeringWheel = steeringWheel;
        }
        
        /// <summary>
        /// Queues the raw buffer unchanged and discards the reply from SendDataWithReturn, so
        /// callers get no result or error back through this path.
        /// </summary>
        public void SendUsbCommandWithReturn(byte[] buffer)
        {
            DAO.AddToQueue(()=>DAO.SendDataWithReturn(buffer));
        }

        /// <summary>
        /// Unlike the other wrappers, this enqueues onto DAO.queue directly instead of calling
        /// AddToQueue. The hardware id is cast to a byte and passed to GeneralFunctionsUtilPIC,
        /// which builds the packet.
        /// </summary>
        public void SetFactoryDefaults(RenroTorDeviceHardwareId id, bool rebootWheel = false)
        {
            var action = new Action(()=>
            {
                var packet = GeneralFunctionsUtilPIC.SetFactoryDefaults((byte)id);
                // When a reboot is requested, bytes 3 and 4 of the prebuilt packet are overwritten
                // before sending; otherwise the packet goes out exactly as the helper built it.
                if (rebootWheel)
                {
                    packet[3] = 1;
                    packet[4] = 255;
                }
                // Byte 0 of the reply is read as a CommunicationResult and anything other than
                // Success is logged; the model is not changed in either case.
                var result = (CommunicationResult)DAO.SendDataWithReturn(packet)[0];
                if(result != CommunicationResult.Success)
                {
                    ErrorInformer.AddMessageWithTrace($"Factory Default not set - communication error: {result}", Environment.StackTrace);
                }
            });
            DAO.queue.Enqueue(action);
        }

        public void SetHidDescriptorTypeWithAction(SteeringWheelDescriptorType type)
        {
            DAO.AddToQueue(()=>SetHidDescriptorType(type));
        }

        /// <summary>
        /// Sends command 113 of the general collection with the wanted descriptor type in the first
        /// data byte, and reads no reply. A send that returns true sets the model's connected flag
        /// to false, so code watching that flag treats the wheel as gone after the switch.
        /// </summary>
        private void SetHidDescriptorType(SteeringWheelDescriptorType type)
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE()
            {UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, UsbGroupCommand = 113};
            command.Data.FixedElementField = (byte)type;
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataNoRead(buffer);
            if (result)
            {
                _steeringWheel.connected = false;
            }
        }
        
        public void GetHidDescriptorTypeWithAction()
        {
            DAO.AddToQueue(()=>GetHidDescriptorType());
        }
        
        /// <summary>
        /// The reply is used only when it is non-null and byte 0 echoes the general collection, in
        /// which case the descriptor type is taken from byte 2. Otherwise the model keeps its
        /// previous value and nothing is logged.
        /// </summary>
        private void GetHidDescriptorType()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE()
                {UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, UsbGroupCommand = 114};
            var buffer = command.Serialize<USB_COMMAND_HEADER_TYPE>(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer, DeviceCollection.General, 0u);
            if (result != null && result[0] == (byte)USB_COLLECTION.USB_COLLECTION_GENERAL)
            {
                _steeringWheel.HidDescriptorType = (SteeringWheelDescriptorType) result[2];
            }
        }

        /// <summary>
        /// Goes on the replacement queue keyed by GetStatus rather than the plain queue, so the
        /// DAO's key handling decides what happens to a status request that is still pending.
        /// </summary>
        public void GetStatusPacketWithAction()
        {
            DAO.AddToUniqueReplacementQueue( UniqueReplacementQueueCommand.GetStatus,()=> GetStatusPacket());
        }
        
        public void GetFirmwareVersionWithAction()
        {
            DAO.AddToQueue(()=>GetFirmwareVersion());
        }

        /// <summary>
        /// Performs the same request as the queued variant, but on the calling thread and without
        /// passing through either DAO queue.
        /// </summary>
        public void GetFirmwareVersionDirectly()
        {
            GetFirmwareVersion();
        }

        /// <summary>
        /// The unsafe block is needed for sizeof on the response struct. The reply layout is byte 0
        /// as the collection echo, then the firmware struct from byte 1 onward, then trailing bytes
        /// after it.
        /// </summary>
        unsafe private void GetFirmwareVersion()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE()
                { UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_READ_UNIT_FIRMWARE_VERSION};
            var buffer = command.Serialize<USB_COMMAND_HEADER_TYPE>(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer,DeviceCollection.General,5u);
            // Old-style replies are told apart by looking past the struct, which occupies indexes
            // 1 to sizeof; the range check covers sizeof+1 up to index 29, because the 30 is
            // exclusive. For a 16-byte struct that means indexes 17..29. Any non-zero byte there
            // selects the date path, which decodes 19 bytes from index 2 with Encoding.Default.
            if (result[0] == (byte)USB_COLLECTION.USB_COLLECTION_GENERAL)
            {
                // already existing firmware versions give the date back so we catch these values here right away.
                // in the future, when firmware is upgraded the 16 byte data will contain 0x08 values (See interface docu) and we can go with the parseFirmwareVersion with struct
                if (result[(sizeof(USB_FIRMWARE_VERSION_RESP)+1)/*indexing starts at 0*/..30].Any(x=> x != 0))
                {
                    // old style firmware version struct, contains a firmware date
                    _steeringWheel.ParseDateBasedFirmwareVersion(Encoding.Default.GetString(result,2,19));
                   return;
                }
                // new style firmware version
                var returnStruct = result.Deserialize<USB_FIRMWARE_VERSION_RESP>(1);
                _steeringWheel.ParseFirmwareVersionStruct(returnStruct);
               return;
            }
            ErrorInformer.AddMessageWithTrace($"GetFirmwareVersion - communication was not successful. Result is {(CommunicationResult)result[0] }", Environment.StackTrace);
        }
        
        public void GetAbsoluteRotaryModeWithAction(int rotaryIndex)
        {
            DAO.AddToQueue(()=>GetAbsoluteRotaryMode(rotaryIndex));
        }

        /// <summary>
        /// Sends a rotary get-mode button command with the rotary index in the first data byte. The
        /// mode comes back in the reply, deserialized from offset 1 as USB_SET_ROTARY_STATE_TYPE.
        /// </summary>
        private void GetAbsoluteRotaryMode(int rotaryIndex)
        {
            USB_SET_BUTTON_COMMAND_TYPE command = new USB_SET_BUTTON_COMMAND_TYPE()
            {   UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, 
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_BUTTON,
                UsbButtonCommand = (byte)BUTON_COMMANDS_ENUM.USB_ROTARY_GET_MODE };
            command.Data.FixedElementField = (byte)rotaryIndex;
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer, DeviceCollection.General, 0u);
            if (result[0] == (byte)USB_COLLECTION.USB_COLLECTION_GENERAL)
            {
                var returnStruct = result.Deserialize<USB_SET_ROTARY_STATE_TYPE>(1);
                // The change event is raised only when SetAbsoluteEncoderMode returns true, so
                // listeners are not notified unless that call reports a change.
                if (_steeringWheel.InputHolder.SetAbsoluteEncoderMode(rotaryIndex,
                        (Race_Hub_Scripts.MelteNo.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode)returnStruct.RotaryMode))
                {
                    _steeringWheel.OnInputHolderChangedEvent(_steeringWheel.InputHolder);
                }

                return;
            }
            ErrorInformer.AddMessageWithTrace($"GetAbsoluteRotaryMode - communication was not successful. Result is {(CommunicationResult)result[0] }", Environment.StackTrace);
            
        }
        
        public void SetAbsoluteRotaryModeWithAction(int rotaryIndex, Race_Hub_Scripts.MelteNo.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode mode)
        {
            DAO.AddToQueue(()=>SetAbsoluteRotaryMode(rotaryIndex,mode));
        }
        
        private void SetAbsoluteRotaryMode(int rotaryIndex, Race_Hub_Scripts.MelteNo.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode mode)
        {
            // Negative indexes are rejected before the byte cast below, where -1, for example,
            // would otherwise become 255 and address a different rotary.
            if (rotaryIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace(
                    $"SetAbsoluteRotaryMode - rotary index was less than 0. This is not a valid index",
                    Environment.StackTrace);
                return;
            }
            USB_SET_ROTARY_STATE_TYPE command = new USB_SET_ROTARY_STATE_TYPE()
            {   UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, 
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_BUTTON,
                UsbButtonCommand = (byte)BUTON_COMMANDS_ENUM.USB_ROTARY_SET_MODE,
                RotaryIndex = (byte)rotaryIndex,
                RotaryMode = (byte) mode
            };
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer, DeviceCollection.General, 0u);
            // The local model is updated only after the wheel echoes the general collection, so a
            // failed send leaves the model showing the previous mode.
            if (result[0] == (byte)USB_COLLECTION.USB_COLLECTION_GENERAL)
            {
                if (_steeringWheel.InputHolder.SetAbsoluteEncoderMode(rotaryIndex,mode))
                {
                    _steeringWheel.OnInputHolderChangedEvent(_steeringWheel.InputHolder);
                }
                return;
            }
            ErrorInformer.AddMessageWithTrace($"SetAbsoluteRotaryMode - communication was not successful. Result is {(CommunicationResult)result[0] }", Environment.StackTrace);
        }

        public void GetClutchBitePointWithAction(int clutchIndex)
        {
            DAO.AddToQueue(()=>GetClutchBitePoint(clutchIndex));
        }
        
        private void GetClutchBitePoint(int clutchIndex)
        {
            byte index;
            // Maps the caller's clutch number to the wheel's analog index: 0 is left, 1 is right,
            // and any other value returns without sending or logging.
            switch (clutchIndex)
            {
                case 0:
                    index = RenroTorSteeringWheel.ClutchAnalogIndexLeft;
                    break;
                case 1:
                    index = RenroTorSteeringWheel.ClutchAnalogIndexRight;
                    break;
                default:
                    return;
            }
            USB_SET_BUTTON_COMMAND_TYPE command = new USB_SET_BUTTON_COMMAND_TYPE()
            {   UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, 
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_BUTTON,
                UsbButtonCommand = (byte)USB_BUTTON_COMMAND.USB_BUTTON_COMMAND_ANALOG_CLUTCH_BITEPOINT };
            command.Data.FixedElementField = index;
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer, DeviceCollection.General, 0u)[0];          
        }
        
        public void SetClutchSettingsWithAction(int clutchIndex,
            ANALOG_CONNECTION connectionState,
            Race_Hub_Scripts.MelteNo.Devices.Wheel.ClutchPaddle.WheelPaddleMode mode, byte bitePoint)
        {
            DAO.AddToQueue(()=>SetClutchSettings(clutchIndex, connectionState, mode, bitePoint));
        }

        private void SetClutchSettings(int clutchIndex,
            ANALOG_CONNECTION connectionState,
            Race_Hub_Scripts.MelteNo.Devices.Wheel.ClutchPaddle.WheelPaddleMode mode, byte bitePoint)
        {
            byte index;
            // Uses the same 0/1 mapping as the getter; any other index returns silently before a
            // packet is built.
            switch (clutchIndex)
            {
                case 0:
                    index = RenroTorSteeringWheel.ClutchAnalogIndexLeft;
                    break;
                case 1:
                    index = RenroTorSteeringWheel.ClutchAnalogIndexRight;
                    break;
                default:
                    return;
            }
            // Connection state, mode and bite point all go out in one analog-state packet
            // addressed by the mapped analog index.
            USB_SET_UNIT_STATE_TYPE command = new USB_SET_UNIT_STATE_TYPE()
            {   UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL,
                UsbGroupCommand = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_BUTTON,
                UsbButtonCommand = (byte)USB_BUTTON_COMMAND.USB_BUTTON_COMMAND_ANALOG_STATE,
                UsbUnitIndex = index,
                Connection = connectionState,
                Mode = mode,
                Bitepoint = bitePoint
            };
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer);
            if (result[0] == (byte)USB_COLLECTION.USB_COLLECTION_GENERAL)
            {
                // The paddle list is indexed with the caller's 0 or 1, not with the analog index,
                // so its order has to be left then right to match the mapping above.
                var clutch = _steeringWheel.InputHolder.
                    GetClutchPaddles()[clutchIndex];
                clutch.SetConnectionState(connectionState);
                clutch.SetMode(mode);
                clutch.SetBitePoint(bitePoint);
                return;
            }
            ErrorInformer.AddMessageWithTrace("Clutch settings were not set. " + $"Communication result was: {(CommunicationResult)result[0]}", Environment.StackTrace);
        }

        /// <summary>
        /// Runs on the calling thread rather than through a queue. The reply is deserialized as the
        /// same struct type from offset 1, and only its UsbOverallState is copied into the model.
        /// </summary>
        public void GetLedOverallState()
        {
            USB_SET_LED_OVERALL_STATE_TYPE command = new USB_SET_LED_OVERALL_STATE_TYPE()
            {   UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL,
                UsbGroupCommand = 83,
                UsbLedCommand = (byte)LED_COMMANDS_ENUM.USB_LED_GET_OVERALL_STATE,
            };
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer, DeviceCollection.General, 0u);
            if (result[0] == (byte)USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                var wheelOverallStateUpdate = result.Deserialize<USB_SET_LED_OVERALL_STATE_TYPE>(1);
                _steeringWheel.LedOverallState = wheelOverallStateUpdate.UsbOverallState;
                return;
            }
            ErrorInformer.AddMessageWithTrace("Overall Led state was not set" + $"Communication result was: {(CommunicationResult)result[0]}", Environment.StackTrace);
        }

        /// <summary>
        /// Builds the 64-byte RPM packet by hand instead of from a command struct; byte 2 stays
        /// zero and the RPM value is written big-endian into bytes 3 and 4.
        /// </summary>
        public void SendRPMData(ushort rpmVal, bool useReplacementQueue = true)
        {
            Action action = () =>
            {
                byte[] response = new byte[64];
                response[0] = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL;
                response[1] = (byte)USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_RPM;
                // Example: 6500 rpm is 0x1964, so byte 3 gets 0x19 (25) and byte 4 gets 0x64
                // (100).
                response[3] = (byte)(((rpmVal) >> 8) & 0xff);
                response[4] = (byte)((rpmVal) & 0xff);
                // The reply is discarded, so a failed RPM update is neither logged nor retried.
                DAO.SendDataWithReturn(response);
            };

            // By default the replacement queue keyed by SetRpm is used; passing false puts every
            // value on the plain queue in call order.
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue( UniqueReplacementQueueCommand.SetRpm,action);
            }
            else
            {
                DAO.AddToQueue(action);

            }
        }

        public void SetGlobalLedStateWithAction(LED_OVERALL_STATE_TYPE state)
        {
            DAO.AddToQueue(()=>SetLedOverallState(state));
        }
        
        /// <summary>
        /// Serializes to a fixed 64 bytes rather than DAO.BufferSize. The model takes the requested
        /// state only when the reply reports success, and a failure is not logged.
        /// </summary>
        private void SetLedOverallState(LED_OVERALL_STATE_TYPE state)
        {
            USB_SET_LED_OVERALL_STATE_TYPE command = new USB_SET_LED_OVERALL_STATE_TYPE()
                {
                    UsbCollection = (byte) USB_COLLECTION.USB_COLLECTION_GENERAL,
                    UsbGroupCommand = (byte) USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_SET_LED_DYNAMIC,
                    UsbLedCommand = (byte) LED_COMMANDS_ENUM.USB_LED_SET_OVERALL_STATE,
                    UsbOverallState = state
                };
            var buffer = command.Serialize(64u);
            var result = DAO.SendDataWithReturn(buffer)[0];
            if (result == (byte) USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                _steeringWheel.LedOverallState = state;
            }
        }
        
        public void SetRpmLedWithAction(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelRpmLed led)
        {
            DAO.AddToQueue(()=>SetRpmLed(led));
        }

        private void SetRpmLed(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelRpmLed led)
        {
            // The LED builds its own command struct for the general collection; a null reply or
            // non-success status is logged, and the model is not touched either way.
            var command = led.ToRpmLedUsbCommandStruct(DeviceCollection.General);
            var buffer = command.Serialize(64u);
            var result = DAO.SendDataWithReturn(buffer);
            if (result == null || result[0] != (byte) USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                ErrorInformer.AddMessageWithTrace("SteeringWheelCommunicationService - error while setting Rpm Led", Environment.StackTrace);
            }
        }     
        
        /// <summary>
        /// The sequence is captured as given and enumerated only when the queued action runs, so
        /// its contents at that moment are what get sent.
        /// </summary>
        public void SetRpmLedsWithAction(IEnumerable<Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelRpmLed> leds, bool useReplacementQueue = false)
        {
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue( UniqueReplacementQueueCommand.SetRpmLeds,()=>SetRpmLeds(leds));
            }
            else
            {
                DAO.AddToQueue(()=>SetRpmLeds(leds));

            }
        }
        
        private void SetRpmLeds(IEnumerable<Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelRpmLed> leds)
        {
            // Sends one packet per LED, one after another inside a single queued action; a failure
            // on one LED is logged and the loop carries on with the rest.
            foreach (var led in leds)
            {
               SetRpmLed(led); // only up to the maximum data size of 64 byte support
            }
        }
        
        public void SetLedPrioritiesWithAction(Race_Hub_Scripts.MelteNo.Devices.Wheel.ISteeringWheelLed led)
        {
            DAO.AddToQueue(()=>SetLedPriorities(led));
        }

        
        private void SetLedPriorities(Race_Hub_Scripts.MelteNo.Devices.Wheel.ISteeringWheelLed led)
        {
            // Here the LED serializes straight to a byte buffer of DAO.BufferSize instead of
            // returning a struct.
            var buffer = led.ToPrioritiesUsbCommand(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer);
            if (result == null || result[0] != (byte) USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                ErrorInformer.AddMessageWithTrace("SteeringWheelCommunicationService - error while setting Led Priorities", Environment.StackTrace);
            }
        }
        
        public void SetLedsPrioritiesWithAction(IEnumerable<Race_Hub_Scripts.MelteNo.Devices.Wheel.ISteeringWheelLed> leds, bool useReplacementQueue = false)
        {
            // The replacement key comes from the exact runtime type of the first element only.
            // GetType equality does not match subclasses, and an empty sequence makes First throw
            // before anything is queued.
            if (useReplacementQueue)
            {
                UniqueReplacementQueueCommand command;
                var lType = leds.First().GetType();
                if (lType == typeof(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelButtonLed))
                {
                    command = UniqueReplacementQueueCommand.SetPushButtonLeds;
                }else if (lType == typeof(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelRotaryLed))
                {
                    command = UniqueReplacementQueueCommand.SetRotaryLeds;
                }else if (lType == typeof(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelSwitchLed))
                {
                    command = UniqueReplacementQueueCommand.SetRockerSwitchLeds;
                }
                else
                {
                    // An unsupported type logs and queues nothing, whereas the plain-queue branch
                    // below does no type check at all.
                    ErrorInformer.AddMessageWithTrace($"unsupported Steering wheel led type for replacement queue",Environment.StackTrace);
                    return;
                }
                DAO.AddToUniqueReplacementQueue( command,()=>SetLedsPriorities(leds));
            }
            else
            {
                DAO.AddToQueue(()=>SetLedsPriorities(leds));

            }
        }
        
        private void SetLedsPriorities(IEnumerable<Race_Hub_Scripts.MelteNo.Devices.Wheel.ISteeringWheelLed> leds)
        {
            foreach (var led in leds)
            {
                SetLedPriorities(led);
            }
        }

        /// <summary>
        /// Uses the same key selection as for LED priorities but over group types; only
        /// absolute-encoder and switch groups have replacement keys.
        /// </summary>
        public void SetLedGroupsWithAction(IEnumerable<Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelLedGroup> groups, bool useReplacementGroup = false)
        {
            if (useReplacementGroup)
            {
                UniqueReplacementQueueCommand command;
                var lType = groups.First().GetType();
                if (lType == typeof(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelAbsoluteEncoderLedGroup))
                {
                    command = UniqueReplacementQueueCommand.SetRotaryGroups;
                }else if (lType == typeof(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelSwitchLedGroup))
                {
                    command = UniqueReplacementQueueCommand.SetRockerSwitchGroups;
                }
                else
                {
                    ErrorInformer.AddMessageWithTrace($"unsupported Steering wheel group type for replacement queue",Environment.StackTrace);
                    return;
                }
                // ToList runs inside the lambda, so the groups are enumerated when the action
                // executes and each is sent through SetLedGroup in order.
                DAO.AddToUniqueReplacementQueue( command,()=>groups.ToList().ForEach(SetLedGroup));
            }
            else
            {
                DAO.AddToQueue(()=>groups.ToList().ForEach(SetLedGroup));

            }
        }

        public void SetLedGroupWithAction(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelLedGroup group)
        {
            DAO.AddToQueue(() => SetLedGroup(group));
        }

        /// <summary>
        /// The group serializes itself to DAO.BufferSize; a null reply or non-success status is
        /// logged, and no model state changes.
        /// </summary>
        private void SetLedGroup(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelLedGroup group)
        {
            var bufferGroup = group.ToLedGroupUsbCommand(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(bufferGroup);
            if (result == null || result[0] != (byte) USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                ErrorInformer.AddMessageWithTrace("SteeringWheelCommunicationService - error while setting Led Group", Environment.StackTrace);
            }
        }   
        
        public void SetFlagLedGroupWithAction(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelFlagLedGroup group)
        {
            DAO.AddToQueue(() => SetFlagLedGroup(group));
        }

        private void SetFlagLedGroup(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelFlagLedGroup group)
        {
            // Flag and push-button groups first build a struct for the general collection, then
            // serialize it to DAO.BufferSize.
            var command = group.ToFlagGroupUsbCommandStruct(DeviceCollection.General);
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer);
            if (result == null || result[0] != (byte) USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                ErrorInformer.AddMessageWithTrace("SteeringWheelCommunicationService - error while setting Flag Led Group", Environment.StackTrace);
            }
        }
        
        public void SetButtonLedGroupWithAction(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelButtonLedGroup group)
        {
            DAO.AddToQueue(() => SetButtonLedGroup(group));
        }

        private void SetButtonLedGroup(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelButtonLedGroup group)
        {
            var command = group.ToPushButtonGroupUsbCommandStruct(DeviceCollection.General);
            var buffer = command.Serialize(DAO.BufferSize);
            var result = DAO.SendDataWithReturn(buffer);
            if (result == null || result[0] != (byte) USB_COMMUNICATION_RESULT.USB_COMMUNICATION_SUCCESS)
            {
                ErrorInformer.AddMessageWithTrace("SteeringWheelCommunicationService - error while setting Button Led Group", Environment.StackTrace);
            }
        }
        
        /// <summary>
        /// All buffers passed in one call share a single replacement entry keyed by
        /// SetSimDataBuffersAll.
        /// </summary>
        public void SendSimDataBuffersWithAction(params Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelSimDataBuffer[] simDataBuffers)
        {
            DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetSimDataBuffersAll,()=>
            {
                foreach (var buffer in simDataBuffers)
                {
                    // The dirty flag is read when the queued action runs, not when it is queued,
                    // so only buffers still marked dirty at that moment are sent.
                    if (buffer.dirty)
                    {
                        SendSimDataBuffer(buffer);
                    }
                }
            });
        }

        /// <summary>
        /// Uses the plain queue and sends the buffer regardless of its dirty flag.
        /// </summary>
        public void SendSimDataBufferWithAction(Race_Hub_Scripts.MelteNo.Devices.Wheel.SteeringWheelSimDataBuffer simDataBuffer)
        {
            DAO.AddToQueue(()=>
            {
                SendSimDataBuffer(simDataBuffer);
            }); 
        }

        public void EnterBootloaderWithAction()
        {
            DAO.AddToQueue(()=>EnterBootloader());
        }
        
        /// <summary>
        /// Runs on the calling thread without going through a queue.
        /// </summary>
        public void EnterBootloaderDirectly()
        {
            EnterBootloader();
        }
        
        
        private void EnterBootloader()
        {
            // Only the header with the bootloader group command is serialized; there is no data
            // byte, and the send result is not inspected.
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE()
                {UsbCollection = (byte)USB_COLLECTION.USB_COLLECTION_GENERAL, UsbGroupCommand =(byte) USB_GENERAL_GROUP_COMMAND.USB_GENERAL_COMMAND_BOOTLOADER};
            var buffer = command.Serialize(DAO.BufferSize);
            // send no read, we got no valid comm response from sspm
            DAO.SendDataNoRead(buffer);
        }
    }
}
