/*
 * Turns a live flag-LED group priority handler into a record for the steering-wheel profile's
 * FlagDataPriorities list. The non-generic entry point checks the handler's identifier type and
 * casts it to the matching generic group handler. The generic overload then copies the identifier,
 * the priority level and the LED-group settings into a new object. The DataType string comes from
 * LedPriorityHandlerXML, so both kinds of priority record use the same names for identifier types.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using Devices.Wheel;
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("FlagLedPriorityData")]
    public class FlagLedGroupPriorityHandlerXML
    {
        // Type and value properties are copied from SteeringWheelFlagLedGroupPriorityHandler.
        [XmlElement("DataType")]
        public string identifierTypePresentable;
        [XmlElement("DataId")]
        public string identifierValue;

        [XmlElement("PriorityLevel")]
        public int priorityLevel;
        
        // Led priority data is a copy from SteeringWheelFlagLedGroupPriority.
        [XmlElement("ActiveValue")]
        public int activeValue;

        [XmlElement("BlinkRate")]
        public ushort blinkRateMs = 100;
        
        [XmlElement("ActiveColor")]
        public LedColor activeGroupColor;
        [XmlElement("InactiveColor")]
        public LedColor inactiveGroupColor;
        [XmlElement("OverrideIndividualPriorities")]
        public bool groupPriorityOverride;

        [XmlArray("IncludedFlagLeds")]
        public bool[] ledControlBits = new bool[6];

        public FlagLedGroupPriorityHandlerXML()
        {
        }

        public static FlagLedGroupPriorityHandlerXML FromLedPriorityHandler(ILedPriorityHandler priorityHandler)
        {
            // Only KeyShort, FIA_Flags and LED_EventNew identifiers are handled, and the handler
            // must be the generic group handler for that type or the cast throws. Any other
            // identifier type returns null, and the profile skips it.
            if (priorityHandler.GetIdentifierType() == typeof(KeyShort))
                return FromLedPriorityHandler((SteeringWheelFlagLedGroupPriorityHandler<KeyShort>)priorityHandler);
            if (priorityHandler.GetIdentifierType() == typeof(FIA_Flags))
                return FromLedPriorityHandler((SteeringWheelFlagLedGroupPriorityHandler<FIA_Flags>)priorityHandler);
            if (priorityHandler.GetIdentifierType() == typeof(LED_EventNew))
                return FromLedPriorityHandler((SteeringWheelFlagLedGroupPriorityHandler<LED_EventNew>)priorityHandler);

            return null;
        }

        public static FlagLedGroupPriorityHandlerXML FromLedPriorityHandler<T>(SteeringWheelFlagLedGroupPriorityHandler<T> priorityHandler) where T:Enum
        {
            var presentableType = LedPriorityHandlerXML.GetPresentableTypeFromIdentifierType(priorityHandler.Identifier.GetType());
            // An empty string means the identifier's type has no DataType name; returning null
            // keeps such handlers out of the saved list.
            if (string.IsNullOrEmpty(presentableType))
                return null;

            var priority = priorityHandler.priority;
            return new FlagLedGroupPriorityHandlerXML()
            {
                identifierTypePresentable = presentableType,
                identifierValue = priorityHandler.Identifier.ToString(),
                priorityLevel = priorityHandler.PriorityLevel,
                //Led Data gathered from the priority instance.
                activeValue = priorityHandler.activeValue,
                blinkRateMs =  priority.blinkRateMs,
                activeGroupColor = priority.activeGroupColor,
                inactiveGroupColor = priority.inactiveGroupColor,
                groupPriorityOverride = priority.groupPriorityOverride,
                ledControlBits = priority.ledControlBits
            };
        }
    }
}
