/*
 * Converts live LED priority handlers into XML records and maps between identifier types and the
 * DataType strings stored in files. FromLedPriorityHandler dispatches on the identifier type to a
 * generic overload, which copies the identifier, level, values, blink rate and colours.
 * GetPresentableTypeFromIdentifierType and GetIdentifierTypeFromPresentableString are inverses
 * over the same three strings, so a type written by one is read back by the other. Unknown input
 * to either method is reported through ErrorInformer.
 */
using Race_Hub_Scripts.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    using System;
    using System.Xml.Serialization;
    using Assets.Race_Hub_Scripts.Services.SimData;
    using QuavaVex.Services;
    using Devices.Wheel;

    [Serializable]
    [XmlRoot("LedPriorityData")]
    public class LedPriorityHandlerXML
    {
        // Type and value properties are copied from LedPriorityHandler
        [XmlElement("DataType")]
        public string identifierTypePresentable;
        [XmlElement("DataId")]
        public string identifierValue;

        [XmlElement("PriorityLevel")]
        public int priorityLevel;
        
        // Led priority data is a copy from LedPriority.
        [XmlElement("ActiveValue")]
        public ushort activeValue;
        [XmlElement("BlinkValue")]
        public ushort blinkValue;
        
        [XmlElement("BlinkRate")]
        public ushort blinkRateMs = 100;
        
        [XmlElement("ActiveColor")]
        public LedColor activeColor;
        [XmlElement("BlinkColor")]
        public LedColor blinkActiveColor;

        public LedPriorityHandlerXML()
        {
        }

        public static LedPriorityHandlerXML FromLedPriorityHandler(ILedPriorityHandler priorityHandler)
        {
            // Each branch casts to LedPriorityHandler of the matched type, so the handler must be
            // exactly that generic class. Identifier types that match no branch return null.
            if (priorityHandler.GetIdentifierType() == typeof(KeyShort))
                return FromLedPriorityHandler((LedPriorityHandler<KeyShort>)priorityHandler);
            if (priorityHandler.GetIdentifierType() == typeof(FIA_Flags))
                return FromLedPriorityHandler((LedPriorityHandler<FIA_Flags>)priorityHandler);
            if (priorityHandler.GetIdentifierType() == typeof(LED_EventNew))
                return FromLedPriorityHandler((LedPriorityHandler<LED_EventNew>)priorityHandler);

            return null;
        }

        public static LedPriorityHandlerXML FromLedPriorityHandler<T>(LedPriorityHandler<T> priorityHandler) where T:Enum
        {
            var presentableType = GetPresentableTypeFromIdentifierType(priorityHandler.Identifier.GetType());
            if (string.IsNullOrEmpty(presentableType))
                return null;

            var priority = priorityHandler.Priority;
            // The identifier's enum ToString becomes DataId. For example, a FIA_Flags handler is
            // saved with DataType "Flag" and a DataId naming the flag member.
            return new LedPriorityHandlerXML()
            {
                identifierTypePresentable = presentableType,
                identifierValue = priorityHandler.Identifier.ToString(),
                priorityLevel = priorityHandler.PriorityLevel,
                //Led Data gathered from the priority instance.
                activeValue = priority.activeValue,
                blinkValue = priority.blinkValue,
                blinkRateMs = priority.blinkRateMs,
                activeColor = priority.activeColor,
                blinkActiveColor = priority.blinkActiveColor,
            };
        }

        private static string _strSimData = "Sim Data"; 
        private static string _strFlag = "Flag"; 
        private static string _strLedData = "Led Data"; 
        /// <summary>
        /// Unknown types are logged with the current stack trace and return an empty string, which
        /// both factories treat as a reason to return null.
        /// </summary>
        public static string GetPresentableTypeFromIdentifierType(Type type)
        {
            if (type == typeof(KeyShort))
                return _strSimData;
            if (type == typeof(FIA_Flags))
                return _strFlag;
            if (type == typeof(LED_EventNew))
                return _strLedData;

            ErrorInformer.AddMessageWithTrace($"Incorrect identifier type received: {type}", Environment.StackTrace);
            
            return string.Empty;
        }

        public static Type GetIdentifierTypeFromPresentableString(string typeStr)
        {
            // typeStr must not be null, because Equals is called on it. Matching is exact and
            // case-sensitive, so "flag" logs an error and returns null.
            if (typeStr.Equals(_strSimData))
                return typeof(KeyShort);
            if (typeStr.Equals(_strFlag))
                return typeof(FIA_Flags);
            if (typeStr.Equals(_strLedData))
                return typeof(LED_EventNew);
            
            ErrorInformer.AddMessageWithTrace($"Incorrect identifier string received: {typeStr}", Environment.StackTrace);
            
            return null;
        }
    }
}
