namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The supported sims are numbered from 3001. The config files accept only ids in that range,
    /// so None, Test and Max never name a sim there. Member names are written to the INI files and
    /// the guide PDF names, so they must not be renamed.
    /// </summary>
    public enum Sim_ID
    {
        None = 0,
        Test = 1,
        AC = 3001,
        ACC,
        AMS,
        AMS_2,
        Dirt4,
        DirtR,
        DR2,
        F1_2019,
        F1_2020,
        F1_2021,
        F1_2022,
        FMS_7,
        Grid2,
        GridA,
        GRID19,
        GridL,
        iRace,
        KartK,
        pCARS,
        pCARS_2,
        pCARS_3,
        R3E,
        RBR,
        rFactor,
        rFactor_Demo,
        rFactor_Steam,
        rF2,
        Max
    }
}
