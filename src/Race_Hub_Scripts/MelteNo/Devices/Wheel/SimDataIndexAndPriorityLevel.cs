using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Object for containing a priority level, and a simDataIndex and functionality for that
    /// 
    /// Also handle updating the led logic
    /// </summary>
    public class SimDataIndexAndPriorityLevel<T> where T : Enum
    {
        #region updatable sim data value

        /// <summary>
        /// Null means this sim data holds no slot in the buffer.
        /// </summary>
        private byte? _index = null;
        /// <summary>
        /// Starts at 0, so a first reading of 0 is not reported as a change.
        /// </summary>
        private ushort _lastSimData = 0;

        /// <summary>
        /// Index of the sim data in the sim data buffer
        /// </summary>
        public byte? SimDataBufferIndex {
            get => _index;
            set
            {
                // Handlers are notified on every assignment, even when the index is unchanged, so
                // an eviction reaches them as null.
                _index = value;
                InvokeBufferIndexUpdatedDelegates();
            }
        }

        #endregion
        
        #region SimData Priority level

        /// <summary>
        /// Lower numbers mean higher priority. The buffer evicts the entry with the largest number
        /// first.
        /// </summary>
        public int priorityLevel = int.MaxValue;

        #endregion

        #region Delegate setup

        
        /// <summary>
        /// Define the callback for when the sim data buffer index is updated
        /// </summary>
        private delegate void SimDataBufferIndexUpdatedDelegate(byte? bufferIndex);

        /// <summary>
        /// List of delegates to extend when the bufferindex is change
        /// </summary>
        private List<SimDataBufferIndexUpdatedDelegate> _simDataBufferdelegates;

        #endregion

        #region Constructor

        public SimDataIndexAndPriorityLevel()
        {
            _simDataBufferdelegates = new List<SimDataBufferIndexUpdatedDelegate>();
        }

        #endregion

        /// <summary>
        /// Update updateable value, and return if the value is new
        /// </summary>
        /// <param name="newSimData"></param>
        /// <returns></returns>
        public bool UpdateSimData(ushort newSimData)
        {
            if (newSimData != _lastSimData)
            {
                _lastSimData = newSimData;
                return true;
            }

            return false;
        }

        public ushort GetLastSimData()
        {
            return _lastSimData;
        }

        /// <summary>
        /// Invoke all delegates
        /// </summary>
        private void InvokeBufferIndexUpdatedDelegates()
        {
            foreach (SimDataBufferIndexUpdatedDelegate simDataBufferdelegate in _simDataBufferdelegates)
            {
                simDataBufferdelegate(SimDataBufferIndex);
            }
        }
        
        #region Delegates

        /// <summary>
        /// Register a led priority handler for updates on buffer index changes, and then
        /// update the handler with the current information. 
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterLedPriorityHandler(ILedPriorityHandler<T> handler)
        {
            _simDataBufferdelegates.Add(handler.UpdateSimDataBufferIndex);
            // Pushes the current index at once, so a handler registered after allocation does not
            // keep a stale slot.
            handler.UpdateSimDataBufferIndex(SimDataBufferIndex);
        }
        
        /// <summary>
        /// Deregister the led priority handler from updates on buffer index changes
        /// </summary>
        /// <param name="handler"></param>
        public void DeregisterLedPriorityHandler(ILedPriorityHandler<T> handler)
        {
            // Method-group delegates compare equal by target and method, so this removes the
            // delegate added at registration. A handler registered twice must be deregistered
            // twice.
            _simDataBufferdelegates.Remove(handler.UpdateSimDataBufferIndex);
        }

        #endregion
    }
}
