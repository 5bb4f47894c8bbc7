using System;

namespace Assets.Race_Hub_Scripts.Services.SimData.Translation_Objects
{
    /// <summary>
    /// A subscribed sim value of any identifier type
    /// </summary>
    public interface ISimData
    {
        /// <summary>
        /// Type of the identifier enum (KeyShort, FIA_Flags, ...)
        /// </summary>
        Type GetIdentifierType();
    }
}
