/*
 * Pairs an enum identifier with a flag-group priority and decides from one simulation value
 * whether that priority is active. The three constructors build the priority from an existing
 * object, from its XML form or from separate values. UpdateActiveState compares each incoming
 * value with activeValue and stores the result, which ActiveValueMet and IsActive both report.
 */
using System;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelFlagLedGroupPriorityHandler<T> : ILedPriorityHandler<T> where T : Enum
    {
        public T Identifier { get; private set; }
        /// <summary>
        /// Boxes the typed identifier for callers that use the non-generic interface.
        /// </summary>
        Enum ILedPriorityHandler.Identifier => Identifier;

        private int priorityLevel;
        public int PriorityLevel
        {
            get => priorityLevel;
            set => priorityLevel = value;
        }
        public SteeringWheelFlagLedGroupPriority priority;
        public ILedPriority Ipriority => priority;

        private bool _activeValueMet;
        
        public bool ActiveValueMet => _activeValueMet;
        public bool IsActive => _activeValueMet;

        public bool IsOnDevice { get; set; }

        public int activeValue = 1;
        
        /// <summary>
        /// Without a level given, the handler gets Int32.MaxValue, and activeValue stays at its
        /// default of 1.
        /// </summary>
        public SteeringWheelFlagLedGroupPriorityHandler(T identifier, SteeringWheelFlagLedGroupPriority priority, int priorityLevel = Int32.MaxValue)
        {
            Identifier = identifier;
            this.priority = priority;
            PriorityLevel = priorityLevel;
        }

        public SteeringWheelFlagLedGroupPriorityHandler(T identifier, FlagLedGroupPriorityHandlerXML handlerXML)
        {
            Identifier = identifier;
            PriorityLevel = handlerXML.priorityLevel;
            this.activeValue = handlerXML.activeValue;
            // ledControlBits is the XML object's own array rather than a copy, so a change to
            // either shows in both.
            this.priority = new SteeringWheelFlagLedGroupPriority
            {
                activeGroupColor = handlerXML.activeGroupColor,
                inactiveGroupColor = handlerXML.inactiveGroupColor,
                blinkRateMs = handlerXML.blinkRateMs,
                groupPriorityOverride = handlerXML.groupPriorityOverride,
                ledControlBits = handlerXML.ledControlBits,
            };
        }
        public SteeringWheelFlagLedGroupPriorityHandler(T identifier, int priorityLevel, int activeValue, LedColor activeColor, bool groupPriorityOverride, bool[] ledControlBits, ushort blinkRate, LedColor inactiveGroupColor)
        {
            Identifier = identifier;
            // Same effect as setting PriorityLevel, whose setter only stores the value.
            this.priorityLevel = priorityLevel;
            this.activeValue = activeValue;
            
            priority = new SteeringWheelFlagLedGroupPriority
            {
                activeGroupColor = activeColor,
                groupPriorityOverride = groupPriorityOverride,
                ledControlBits = ledControlBits,
                blinkRateMs = blinkRate,
                inactiveGroupColor = inactiveGroupColor,
            };
        }

        /// <summary>
        /// The test is strictly greater than. With activeValue 1, a value of 1 leaves the handler
        /// inactive and 2 makes it active.
        /// </summary>
        public bool UpdateActiveState(ushort simData)
        {
            _activeValueMet = simData > activeValue;
            return IsActive;
        }
        
        /// <summary>
        /// This handler does not read from a buffer index, so the value is ignored.
        /// </summary>
        public void UpdateSimDataBufferIndex(byte? bufferIndex)
        {
            return;
        }

        public Type GetIdentifierType()
        {
            return typeof(T);
        }
    }
}
