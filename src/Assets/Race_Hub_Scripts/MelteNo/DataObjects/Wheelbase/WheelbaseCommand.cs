namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// The command byte of a wheelbase command report (WheelbaseCommandHeader.Command). Each command has one
    /// payload struct, sent after the header and answered after the header of the reply.
    /// </summary>
    public enum WheelbaseCommand : byte
    {
        /// No payload; replies WheelbaseStatusReplyPacket.
        GetStatus = 0x01,
        /// No payload; replies WheelbaseCalvelin_StatusReplyPacket.
        GetCalvelinStatus = 0x02,
        /// WheelbaseProfileIndexPacket; replies the WheelbaseProfilePacket of that slot.
        GetProfile = 0x10,
        /// WheelbaseProfilePacket written to the slot of its index; replies it as the device keeps it.
        SetProfile = 0x11,
        /// WheelbaseProfilePacket appended as the active profile; replies the WheelbaseProfileIndexPacket of its slot.
        AddProfile = 0x12,
        /// WheelbaseProfileIndexPacket; the later slots move down by one.
        DeleteProfile = 0x13,
        /// WheelbaseProfileIndexPacket.
        SetActiveProfile = 0x14,
        /// WheelbaseProfileIndexPacket.
        SetDefaultProfile = 0x15,
        /// No payload; replies WheelbaseHardwareSettingsPacket.
        GetHardwareSettings = 0x20,
        /// WheelbaseHardwareSettingsPacket; replies it as the device keeps it.
        SetHardwareSettings = 0x21,
        /// No payload; replies WheelbaseHidButtonReport.
        GetHidInput = 0x30,
        /// No payload; replies WheelbaseLedPacket.
        GetLeds = 0x40,
        /// WheelbaseLedPacket; replies it as the device keeps it.
        SetLeds = 0x41,
        /// WheelbaseUsbCommandPacket.
        UsbCommand = 0x50,
        /// No payload: writes the settings to flash.
        SaveSettings = 0x51,
        /// WheelbaseHighTorquePacket holding RenroTorWheelbase.ActivateHighTorqueModeChallengeValue.
        ActivateHighTorque = 0x60,
        /// No payload.
        DisableHighTorque = 0x61,
        /// No payload and no reply: the device leaves for its bootloader (DFU mode under RenroTorWheelbase.BootloaderIds).
        EnterBootloader = 0x7F
    }
}
