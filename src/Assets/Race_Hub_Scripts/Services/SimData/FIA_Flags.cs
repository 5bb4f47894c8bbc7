namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Numbered 0 to 8 in order; inserting a member renumbers the ones after it.
    /// </summary>
    public enum FIA_Flags
    {
        GreenFlag,
        YellowFlag,
        DoubleYellow,
        BlueFlag,
        WhiteFlag,
        BlackFlag,
        ChequeredFlag,
        SafetyCar,
        VSC
    }
}
