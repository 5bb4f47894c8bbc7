namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
    /// <summary>
    /// The status reply of Calvelin's own part of the wheelbase firmware.
    /// </summary>
    public struct WheelbaseCalvelin_StatusReplyPacket
    {
    }
}
