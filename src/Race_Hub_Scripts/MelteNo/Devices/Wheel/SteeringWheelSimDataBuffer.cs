using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.MelteNo.Devices.Wheel;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Debug = UnityEngine.Debug;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
    /// <summary>
    /// Object that handles the sim data buffer for the wheel
    /// </summary>
    public class SteeringWheelSimDataBuffer
    {
        #region Sim data buffer

        /// <summary>
        /// Array per led group
        /// </summary>
        private readonly ushort[] _simDataBuffer;

        #endregion
        
        // The LedGroup for specialization/special handling
        public SteeringWheelLedGroupType LedGroupType { get; }

        #region SimDataObjects

        // The indexes in the sim data objects that are sent to the wheel SHORT values
        private readonly ConcurrentDictionary<SimDataObject<KeyShort>, SimDataIndexAndPriorityLevel<KeyShort>>
            _simDataObjectsData;

        // The indexes in the sim data objects that are sent to the wheel FIA FLAGS
        private readonly ConcurrentDictionary<SimDataObject<FIA_Flags>, SimDataIndexAndPriorityLevel<FIA_Flags>>
            _simDataObjectsFlag;

        #endregion

        #region Sim Data Indexes

        // All available indexes
        private readonly SortedSet<byte> _bufferIndexes;

        #endregion

        #region Buffer / Update logic

        /// <summary>
        /// Copy of the sim data buffer
        /// </summary>
        public ushort[] SimDataBuffer => (ushort[]) _simDataBuffer.Clone();
        
        public uint BufferLength { get; }
        
        /// <summary>
        /// Set whenever a slot's value changes. Nothing in this class clears it, so whoever sends
        /// the buffer has to reset it.
        /// </summary>
        public bool dirty = false;

        #endregion

        #region Get set methods

        public byte _bufferIndexesUsed = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the object
        /// </summary>
        /// <param name="bufferLength"></param>
        public SteeringWheelSimDataBuffer(uint bufferLength, SteeringWheelLedGroupType ledGroupType)
        {
            // Setup the list
            BufferLength = bufferLength;
            // One ushort per slot, all starting at 0.
            _simDataBuffer = new ushort[bufferLength];
            // Holds the free slot numbers. SortedSet keeps them ordered so the smallest free slot
            // is handed out first. With length 10, the first three allocations get 0, 1 and 2.
            _bufferIndexes = new SortedSet<byte>();
            for (byte i = 0; i < bufferLength; i++)
            {
                _bufferIndexes.Add(i);
            }

            LedGroupType = ledGroupType;
            
            _simDataObjectsData = new ConcurrentDictionary<SimDataObject<KeyShort>, SimDataIndexAndPriorityLevel<KeyShort>>();
            _simDataObjectsFlag = new ConcurrentDictionary<SimDataObject<FIA_Flags>, SimDataIndexAndPriorityLevel<FIA_Flags>>();
        }

        #endregion

        #region Add simData objects

        /// <summary>
        /// Get the sim data objects that are added
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SimDataObject<KeyShort>> GetSimDataObjectsData()
        {
            // ConcurrentDictionary.Keys returns a copy, so objects added later are not seen
            // through this result.
            return _simDataObjectsData.Keys;
        }
        
        /// <summary>
        /// Get the sim data objects that are added
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SimDataObject<FIA_Flags>> GetSimDataObjectsFlag()
        {
            return _simDataObjectsFlag.Keys;
        }

        /// <summary>
        /// Adds a sim data object and determines what type it is and where to put it
        /// </summary>
        /// <param name="simDataObject"></param>
        public void AddSimDataObject(ISimData simDataObject)
        {
            // Dispatches on the identifier type. Any type other than KeyShort or FIA_Flags is
            // ignored without a message.
            if (simDataObject.GetIdentifierType() ==  typeof(KeyShort))
            {
                AddSimDataObject((SimDataObject<KeyShort>) simDataObject);
                return;
            }
            
            if (simDataObject.GetIdentifierType() ==  typeof(FIA_Flags))
            {
                AddSimDataObject((SimDataObject<FIA_Flags>) simDataObject);
            }
        }

        /// <summary>
        /// Add short data
        /// </summary>
        /// <param name="simDataObject"></param>
        public void AddSimDataObject(SimDataObject<KeyShort> simDataObject)
        {
            // TryAdd leaves an existing entry untouched, so adding the same object twice keeps its
            // slot, priority level and registered handlers.
            _simDataObjectsData.TryAdd(simDataObject, new ());
        }

        
        /// <summary>
        /// Add fia flag data
        /// </summary>
        /// <param name="simDataObject"></param>
        public void AddSimDataObject(SimDataObject<FIA_Flags> simDataObject)
        {
            _simDataObjectsFlag.TryAdd(simDataObject, new ());
        }

        #endregion

        #region Register led priority handler

        /// <summary>
        /// register a new led priority handler for this object and simData Object
        /// </summary>
        /// <param name="simDataObject"></param>
        /// <param name="handler"></param>
        public void RegisterLedPriorityHandler(ISimData simDataObject, ILedPriorityHandler handler)
        {
            // The handler must have the same identifier type as the sim data, or the cast throws.
            if (simDataObject.GetIdentifierType() ==  typeof(KeyShort))
            {
                RegisterLedPriorityHandler((SimDataObject<KeyShort>) simDataObject, (ILedPriorityHandler<KeyShort>) handler);
                return;
            }
            
            if (simDataObject.GetIdentifierType() ==  typeof(FIA_Flags))
            {
                RegisterLedPriorityHandler((SimDataObject<FIA_Flags>) simDataObject, (ILedPriorityHandler<FIA_Flags>) handler);
            }
        }

        /// <summary>
        /// register a new led priority handler for this object and simData Object
        /// </summary>
        /// <param name="simDataObject"></param>
        /// <param name="handler"></param>
        public void RegisterLedPriorityHandler(SimDataObject<KeyShort> simDataObject,
            ILedPriorityHandler<KeyShort> handler)
        {
            // Registration only works after AddSimDataObject. An unknown object is ignored without
            // a message.
            if (!_simDataObjectsData.ContainsKey(simDataObject))
            {
                return;
            }

            _simDataObjectsData[simDataObject].RegisterLedPriorityHandler(handler);
        }
        
        /// <summary>
        /// register a new led priority handler for this object and simData Object
        /// </summary>
        /// <param name="simDataObject"></param>
        /// <param name="handler"></param>
        public void RegisterLedPriorityHandler(SimDataObject<FIA_Flags> simDataObject,
            ILedPriorityHandler<FIA_Flags> handler)
        {
            if (!_simDataObjectsFlag.ContainsKey(simDataObject))
            {
                return;
            }

            _simDataObjectsFlag[simDataObject].RegisterLedPriorityHandler(handler);
        }

        public void DeregisterLedPriorityHandler(SimDataObject<KeyShort> simDataObject,
            ILedPriorityHandler<KeyShort> handler)
        {
            if (!_simDataObjectsData.ContainsKey(simDataObject))
            {
                return;
            }

            _simDataObjectsData[simDataObject].DeregisterLedPriorityHandler(handler);
        }
        
        public void DeregisterLedPriorityHandler(SimDataObject<FIA_Flags> simDataObject,
            ILedPriorityHandler<FIA_Flags> handler)
        {
            if (!_simDataObjectsFlag.ContainsKey(simDataObject))
            {
                return;
            }

            _simDataObjectsFlag[simDataObject].DeregisterLedPriorityHandler(handler);
        }
        
        #endregion
        
        /// <summary>
        /// Build the sim data for the wheel
        /// </summary>
        public void BuildSimDataBuffer()
        {
            // Short values are written first, then flags. Each entry writes only into the slot it
            // holds.
            SetSimDataInBuffer(_simDataObjectsData);
            SetSimDataInBuffer(_simDataObjectsFlag);
        }

        /// <summary>
        /// Buffer index connected to a sim data object
        /// </summary>
        /// <param name="simDataObjects"></param>
        /// <typeparam name="T"></typeparam>
        private void SetSimDataInBuffer<T>(
            ConcurrentDictionary<SimDataObject<T>, SimDataIndexAndPriorityLevel<T>> simDataObjects
        ) where T : Enum
        {
            // Loop all objects
            foreach (var simDataObject in simDataObjects)
            {
                // Get the index and priorityLevel object
                var indexAndPriorityLevel = simDataObject.Value;

                // If index value is set
                if (indexAndPriorityLevel.SimDataBufferIndex.HasValue)
                {
                    // Entries without a slot are skipped, and their last value is not refreshed.
                    // UpdateSimData also stores the new value, so it must run before
                    // GetLastSimData.
                    bool updatedSimData = indexAndPriorityLevel.UpdateSimData(simDataObject.Key.GetSimDataBufferValue());
                    var ledGroupData = indexAndPriorityLevel.GetLastSimData();
                    
                    // When new value
                    if (updatedSimData || //Event
                        !_simDataBuffer[indexAndPriorityLevel.SimDataBufferIndex.Value].Equals(ledGroupData)) //State
                    {

                        // The slot is also rewritten when the value is unchanged but the slot
                        // holds something else. This covers ClearBuffer, SetSimDataBufferValue, or
                        // a slot that has just moved to this entry.
                        _simDataBuffer[indexAndPriorityLevel.SimDataBufferIndex.Value] = ledGroupData;

                        // Mark as dirty
                        dirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Is the buffer filled to capacity?
        /// </summary>
        /// <returns></returns>
        public bool IsOutOfSpace()
        {
            // True only when no slot is free. A request can still succeed by evicting a
            // lower-priority entry.
            return _bufferIndexes.Count == 0;
        }

        #region Get buffer index

        /// <summary>
        /// Get an index for the sim data buffer if possible
        ///
        /// If the index is not in use, a new index will be allocated if available, otherwise it will try to allocate
        /// based on lower priority levels. If no lower priority levels it will return false. 
        /// 
        /// The buffer indexes in simData is update if successful.
        /// </summary>
        /// <param name="simDataObject"></param>
        /// <param name="priorityLevel"></param>
        /// <returns></returns>
        public bool GetIndexForSimData(SimDataObject<KeyShort> simDataObject, int priorityLevel)
        {
            if (!_simDataObjectsData.ContainsKey(simDataObject))
            {
                ErrorInformer.AddMessageWithTrace("Requested Sim Data Object not found in buffer list", Environment.StackTrace);
                return false;
            }

            // Use the highest priority for the indexes when used by multiple. It is set before a
            // slot is sought, so an eviction weighs the requested level.
            if (priorityLevel < _simDataObjectsData[simDataObject].priorityLevel)
            {
                // The lower number wins. A stored 5 with a request of 2 becomes 2, while a request
                // of 7 leaves 5.
                _simDataObjectsData[simDataObject].priorityLevel = priorityLevel;
            }

            // Returns the current slot if the entry already has one. Otherwise it takes a free
            // slot or evicts another entry. Null means no slot was found.
            byte? newIndex = GetNewBufferIndex(_simDataObjectsData[simDataObject]);
            // The assignment notifies every registered handler with the new slot or null.
            _simDataObjectsData[simDataObject].SimDataBufferIndex = newIndex;
            
            return newIndex.HasValue;
        }
        
        /// <summary>
        /// Get an index for the sim data buffer if possible
        ///
        /// If the index is not in use, a new index will be allocated if available, otherwise it will try to allocate
        /// based on lower priority levels. If no lower priority levels it will return false. 
        /// 
        /// The buffer indexes in simData is update if successful.
        /// </summary>
        /// <param name="simDataObject"></param>
        /// <param name="priorityLevel"></param>
        /// <returns></returns>
        public bool GetIndexForSimData(SimDataObject<FIA_Flags> simDataObject, int priorityLevel)
        {
            if (!_simDataObjectsFlag.ContainsKey(simDataObject))
            {
                ErrorInformer.AddMessageWithTrace("Requested Sim Data Object not found in buffer list", Environment.StackTrace);
                return false;
            }

            // Use the highest priority for the indexes when used by multiple
            if (priorityLevel < _simDataObjectsFlag[simDataObject].priorityLevel)
            {
                _simDataObjectsFlag[simDataObject].priorityLevel = priorityLevel;
            }

            byte? newIndex = GetNewBufferIndex(_simDataObjectsFlag[simDataObject]);
            _simDataObjectsFlag[simDataObject].SimDataBufferIndex = newIndex;
            
            return newIndex.HasValue;
        }
        
        /// <summary>
        /// Get a new sim data index, or the current one if the index is already set. 
        /// </summary>
        /// <param name="indexAndPriorityLevel"></param>
        /// <returns></returns>
        private byte? GetNewBufferIndex<T>(SimDataIndexAndPriorityLevel<T> indexAndPriorityLevel)
            where T : Enum
        {

            byte? index = indexAndPriorityLevel.SimDataBufferIndex;
            if (index is not null)
            {
                return index;
            }

            // With no free slot, try to free one held by a lower-priority entry before allocating.
            if (_bufferIndexes.Count == 0)
            {
                if (!TryRemoveIndexFromOtherSimData(indexAndPriorityLevel))
                {
                    ErrorInformer.AddMessageWithTrace("No more space in sim data buffer", Environment.StackTrace);
                    return null;
                };                    
            }
            
            // After an eviction the freed slot is back in the set, so the smallest free slot is
            // taken here.
            index = GetAndRemoveMinBufferIndex();
            return index;
        }

        /// <summary>
        /// Get and remove the minimum buffer index and return it
        /// </summary>
        /// <returns></returns>
        private byte? GetAndRemoveMinBufferIndex()
        {
            if (_bufferIndexes.Count == 0)
            {
                return null;
            }
            
            // Read before removing, so the removed value is the one returned.
            byte? min = _bufferIndexes.Min;
            _bufferIndexes.Remove(_bufferIndexes.Min);
            return min;
        }

        /// <summary>
        /// Handle the scenario where there are no free indexes left which results in either the value
        /// not being monitored, or if a sim data can be cleared which results in it no longer being
        /// monitored and having no effect on the wheel when triggered. 
        /// </summary>
        /// <param name="indexAndPriorityLevel"></param>
        /// <returns></returns>
        private bool TryRemoveIndexFromOtherSimData<T>(SimDataIndexAndPriorityLevel<T> indexAndPriorityLevel)
            where T : Enum
        {
            // Determine what sim data object with higher priority level has the lowest priority level
            SimDataObject<KeyShort> lowestPriorityData = null;
            SimDataObject<FIA_Flags> lowestPriorityFlag = null;
            // -1 marks that no candidate has been found yet.
            var maxPriority = -1;
            var useFlag = false;
            
            // Loop the sim data keys
            foreach (var valuePair in _simDataObjectsData)
            {
                var priority = valuePair.Value.priorityLevel;

                // Only entries holding a slot with a strictly larger number, meaning lower
                // priority, are candidates. Equal levels are never evicted.
                if (valuePair.Value.SimDataBufferIndex.HasValue && priority > indexAndPriorityLevel.priorityLevel)
                {
                    // Keeps the largest level seen. With a requester at 2 and short entries at 3
                    // and 5, the entry at 5 is chosen.
                    if (lowestPriorityData == null || maxPriority < priority)
                    {
                        lowestPriorityData = valuePair.Key;
                        maxPriority = priority;
                    }
                }
            }
            
            // Loop the data flag keys
            foreach (var valuePair in _simDataObjectsFlag)
            {
                var priority = valuePair.Value.priorityLevel;
                
                // A flag entry replaces the candidate only with a strictly larger level. On a tie
                // with a short entry, the short entry is evicted.
                if (valuePair.Value.SimDataBufferIndex.HasValue && priority > indexAndPriorityLevel.priorityLevel &&  maxPriority < priority)
                {
                    lowestPriorityFlag = valuePair.Key;
                    maxPriority = priority;
                    useFlag = true;
                }
            }

            // Found a simdata connected with a priority level higher than the one added. 
            if (maxPriority > -1)
            {
                // clear the buffer index connection, which frees the sim data's buffer index
                if (useFlag)
                {
                    // Returns the slot to the free set and passes null to that entry's handlers.
                    RemoveIndexFromSimData(lowestPriorityFlag);
                }
                else
                {
                    RemoveIndexFromSimData(lowestPriorityData);
                }
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Remove an index from the simData
        /// </summary>
        /// <param name="simData"></param>
        private void RemoveIndexFromSimData(SimDataObject<KeyShort> simData)
        {
            // An entry without a slot has nothing to give back.
            if (!_simDataObjectsData[simData].SimDataBufferIndex.HasValue)
            {
                return;
            }
            
            byte index = _simDataObjectsData[simData].SimDataBufferIndex.Value;

            // Just to make sure
            _bufferIndexes.Add(index);
            // Setting null triggers the handlers, which mark their priority with 255.
            _simDataObjectsData[simData].SimDataBufferIndex = null;
        }
        
        /// <summary>
        /// Remove an index from the simData
        /// </summary>
        /// <param name="simData"></param>
        private void RemoveIndexFromSimData(SimDataObject<FIA_Flags> simData)
        {
            if (!_simDataObjectsFlag[simData].SimDataBufferIndex.HasValue)
            {
                return;
            }
            
            byte index = _simDataObjectsFlag[simData].SimDataBufferIndex.Value;

            // Just to make sure
            _bufferIndexes.Add(index);
            _simDataObjectsFlag[simData].SimDataBufferIndex = null;
        }

        #endregion
        
        /// <summary>
        /// Set the buffer information at a specific index with a specific value
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        public void SetSimDataBufferValue(uint index, ushort value)
        {
            // Out-of-range writes are reported and dropped instead of throwing.
            if (index >= _simDataBuffer.Length)
            {
                ErrorInformer.AddErrorMessage("SteeringWheelSimDataBuffer index was too large");
                return;
            }
            
            // Writing an equal value leaves dirty unchanged.
            if (value.Equals(_simDataBuffer[index]))
            {
                return;
            }
            
            _simDataBuffer[index] = value;
            dirty = true;
        }

        /// <summary>
        /// Set all values to zero
        /// </summary>
        public void ClearBuffer()
        {
            // The next BuildSimDataBuffer writes back every slot whose entry value is not 0.
            for (int i = 0; i < _simDataBuffer.Length; i++)
            {
                _simDataBuffer[i] = 0;
            }
            dirty = true;
        }
    }
}
