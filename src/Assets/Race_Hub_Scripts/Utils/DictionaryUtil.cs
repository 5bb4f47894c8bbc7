namespace Assets.Race_Hub_Scripts.Utils
{
    using System;
    using System.Collections.Generic;

    using Assets.Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;

    public static class DictionaryUtil
    {
        /// <summary>
        /// A new dictionary with one entry for each value of the enum TKey, each holding a new TValue.
        /// </summary>
        public static TDict PopulateNewWithDefault<TDict, TKey, TValue>()
            where TDict : IDictionary<TKey, TValue>, new()
            where TKey : Enum
            where TValue : new()
        {
            var dict = new TDict();
            foreach (TKey key in Enum.GetValues(typeof(TKey)))
            {
                dict[key] = new TValue();
            }

            return dict;
        }

        /// <summary>
        /// Sets each holder from the bit of the bitfield at the position its key's value gives.
        /// </summary>
        public static void SetStatusHoldersForDict<TKey>(IDictionary<TKey, StatusHolderBool> dict, uint bitfield) where TKey : Enum
        {
            foreach (var pair in dict)
            {
                pair.Value.Status = bitfield.BitShiftAndConvertToBool(pair.Key);
            }
        }

        /// <summary>
        /// The bitfield with each holder's status at the position its key's value gives.
        /// </summary>
        public static uint ConvertStatusHolderDictToBitfield<TKey>(IDictionary<TKey, StatusHolderBool> dict) where TKey : Enum
        {
            uint bitfield = 0;
            foreach (var pair in dict)
            {
                bitfield = pair.Value.Status.SetBitInFieldFromEnum(pair.Key, bitfield);
            }

            return bitfield;
        }
    }
}
