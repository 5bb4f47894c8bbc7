/*
 * One serializable pairing of an enum value with its localized string.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class EnumLocalizerItem <T> where T: Enum
{
    public T localizerEnum;
    public LocalizedString localizedString;
}
