using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;

namespace Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects
{
    /// <summary>
    /// One subscribed sim value, translated into the ushort that is put in a sim data buffer and
    /// compared with the led priorities. Registered led priority handlers are given the new value
    /// whenever it changes.
    /// </summary>
    public abstract class SimDataObject<T> : ISimData where T : Enum
    {
        private readonly List<ILedPriorityHandler<T>> _ledPriorityHandlers = new List<ILedPriorityHandler<T>>();

        protected SimDataObject(T identifier)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// The sim data identifier of this value
        /// </summary>
        public T Identifier { get; }

        /// <summary>
        /// Set when the value sent to the wheel changes. Whoever acts on the change resets it.
        /// </summary>
        public bool Dirty { get; set; }

        public Type GetIdentifierType()
        {
            return typeof(T);
        }

        /// <summary>
        /// The value as it is sent to the wheel
        /// </summary>
        public abstract ushort GetSimDataBufferValue();

        /// <summary>
        /// Stores a value as published to the sim data
        /// </summary>
        protected abstract void SetValue(object value);

        /// <summary>
        /// Stores the value that stands for no sim data
        /// </summary>
        protected abstract void ResetValue();

        /// <summary>
        /// Updates the value with one published under the identifier
        /// </summary>
        /// <param name="identifier">identifier the value was published under</param>
        /// <param name="value">published value</param>
        public void UpdateSimData(T identifier, object value)
        {
            ushort lastValue = GetSimDataBufferValue();
            SetValue(value);
            CheckValueChanged(lastValue);
        }

        /// <summary>
        /// Resets the value to no sim data
        /// </summary>
        public void ClearSimData()
        {
            ushort lastValue = GetSimDataBufferValue();
            ResetValue();
            CheckValueChanged(lastValue);
        }

        /// <summary>
        /// Keeps the handler informed of this value, starting with the current one
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterLedPriorityHandler(ILedPriorityHandler<T> handler)
        {
            lock (_ledPriorityHandlers)
            {
                if (!_ledPriorityHandlers.Contains(handler))
                {
                    _ledPriorityHandlers.Add(handler);
                }
            }

            handler.UpdateActiveState(GetSimDataBufferValue());
        }

        private void CheckValueChanged(ushort lastValue)
        {
            ushort value = GetSimDataBufferValue();
            if (value == lastValue)
            {
                return;
            }

            Dirty = true;
            lock (_ledPriorityHandlers)
            {
                foreach (var handler in _ledPriorityHandlers)
                {
                    handler.UpdateActiveState(value);
                }
            }
        }
    }
}
