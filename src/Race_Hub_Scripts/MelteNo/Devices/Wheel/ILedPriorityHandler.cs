using System;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Sim data rule for a led, without its identifier type. Lets handlers of any identifier enum
    /// share one list, sorted by priority level.
    /// </summary>
    public interface ILedPriorityHandler
    {
        /// <summary>
        /// Sim data identifier the rule listens to
        /// </summary>
        Enum Identifier { get; }

        /// <summary>
        /// Lower numbers mean higher priority
        /// </summary>
        int PriorityLevel { get; }

        /// <summary>
        /// Priority sent to the device while this rule is chosen
        /// </summary>
        ILedPriority Ipriority { get; }

        /// <summary>
        /// True while the last sim data value met the rule
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Type of the identifier enum
        /// </summary>
        Type GetIdentifierType();

        /// <summary>
        /// Checks the sim data value (as sent in the sim data buffer) against the rule
        /// </summary>
        /// <returns>IsActive after the update</returns>
        bool UpdateActiveState(ushort simData);

        /// <summary>
        /// Index of the rule's sim data in the sim data buffer, null when it has none
        /// </summary>
        void UpdateSimDataBufferIndex(byte? bufferIndex);
    }
}
