/*
 * Maps enum values to localized strings by walking a serialized list of EnumLocalizerItem pairs in
 * order; the first pair whose enum equals the requested value wins, and null comes back when none
 * matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class EnumLocalizer <T> where T : Enum
{
    [SerializeField] private List<EnumLocalizerItem<T>> localizerItems;

    public LocalizedString GetLocalizedString(T stringEnum)
    {
        foreach (var localizerItem in localizerItems)
        {
            if (localizerItem.localizerEnum.Equals(stringEnum))
            {
                return localizerItem.localizedString;
            }
        }

        return null;
    }

    public string GetLocalizedStringToString(T stringEnum)
    {
        return GetLocalizedString(stringEnum).GetLocalizedString();
    }
}
