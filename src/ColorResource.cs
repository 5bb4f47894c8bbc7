/*
 * Base for color targets; ApplyColor reports whether applying succeeded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public abstract class ColorResource
{
    public abstract bool ApplyColor();
}
