namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders
{
    using System;

    /// <summary>
    /// One status bit of a device. Read Status, or subscribe to StatusChanged.
    /// </summary>
    public class StatusHolderBool
    {
        private bool _status;

        public event EventHandler<bool> StatusChanged;

        public bool Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;

                _status = value;
                StatusChanged?.Invoke(this, value);
            }
        }

        public StatusHolderBool()
        {
        }

        public StatusHolderBool(bool status)
        {
            _status = status;
        }
    }
}
