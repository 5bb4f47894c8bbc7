using System;
using QuavaVex.MelteNo.Devices.Wheel;
using Color = UnityEngine.Color;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Object for handling SimData priorities for a Led
    /// </summary>
    public interface ILedPriorityHandler<T> : ILedPriorityHandler where T : Enum
    {
        /// <summary>
        /// Enum that defines whether the logic is to switch on with the field in simdata sharing
        /// index for a led. 
        /// </summary>
        T Identifier { get; }
    }
    
    /// <summary>
    /// Links one sim data identifier to one LedPriority and records whether the current value
    /// passes its active and blink thresholds.
    /// </summary>
    [Serializable]
    public class LedPriorityHandler<T> : ILedPriorityHandler<T> where T : Enum
    {
        #region Parameters / Variables   
        
        private int _priorityLevel; 
        private readonly LedPriority _priority;
        private bool _activeValueMet;
        private bool _blinkValueMet;
        
        
        #endregion

        #region Id
        
        /// <summary>
        /// The activeLogic identifier
        /// </summary>
        public T Identifier { get; }

        /// <summary>
        /// The typed identifier as a plain Enum for the non-generic interface
        /// </summary>
        Enum ILedPriorityHandler.Identifier => Identifier;
        
        /// <summary>
        /// The sim data priority level
        /// </summary>
        public int PriorityLevel
        {
            get => _priorityLevel;
            set => _priorityLevel = value;
        }
        
        /// <summary>
        /// Set the priority trigger limits
        /// </summary>
        public LedPriority Priority => _priority;

        /// <summary>
        /// Set the priority trigger limits
        /// </summary>
        public ILedPriority Ipriority => Priority;

        public bool ActiveValueMet => _activeValueMet;

        public bool BlinkValueMet => _blinkValueMet;

        public bool IsActive => _activeValueMet || _blinkValueMet;

        #endregion
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identifier">
        /// <see cref="Identifier"/>
        /// </param>
        /// <param name="priority">
        /// <see cref="Priority"/>
        /// </param>
        /// <param name="priorityLevel">
        /// <see cref="PriorityLevel"></see>
        /// </param>
        public LedPriorityHandler(T identifier, LedPriority priority, int priorityLevel = int.MaxValue)
        {
            // The default level int.MaxValue ranks below every other level, because lower numbers
            // mean higher priority.
            Identifier = identifier;
            _priority = priority;
            PriorityLevel = priorityLevel;
        }
        
        /// <summary>
        /// Update the handler's state of whether the handler should apply its brightness
        /// or blink logic
        /// </summary>
        /// <param name="simData"></param>
        /// <returns></returns>
        public bool UpdateActiveState(ushort simData)
        {
            // The comparisons are strict. With activeValue 100, a value of 100 is not active and
            // 101 is.
            _activeValueMet = simData > Priority.activeValue;
            _blinkValueMet = simData > Priority.blinkValue;

            return IsActive;
        }

        /// <summary>
        /// Update the simdataindex for the handler defining where in the simdata 
        /// buffer the relevant sim data is
        /// </summary>
        /// <param name="bufferIndex"></param>
        public void UpdateSimDataBufferIndex(byte? bufferIndex)
        {
            if (bufferIndex is null)
            {
                // 255 marks the priority as having no buffer slot, so real slots must stay at 254
                // or below.
                Priority.gameDataBufferIndex = 255;
                return;
            }
            
            Priority.gameDataBufferIndex = (byte) bufferIndex;
        }

        public Type GetIdentifierType()
        {
            return typeof(T);
        }
    }
}
