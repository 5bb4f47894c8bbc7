using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colour palette of the UI: a colour for every ColorStyleNames member. Created on first use,
/// so it is ready before any Awake that asks for a colour.
/// </summary>
public class ColorStyleUtil
{
    private static ColorStyleUtil _instance;

    /// <summary>
    /// Built on first read without a lock; an instance built by a racing thread holds the same
    /// colours.
    /// </summary>
    public static ColorStyleUtil instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ColorStyleUtil();
            }
            return _instance;
        }
    }

    /// <summary>
    /// A plain dark theme with an orange accent.
    /// </summary>
    private readonly Dictionary<ColorStyleNames, Color> colorStyles = new Dictionary<ColorStyleNames, Color>
    {
        { ColorStyleNames.PRIMARY, new Color(1f, 0.47f, 0f) },
        { ColorStyleNames.PRIMARYBACKGROUND, new Color(0.55f, 0.25f, 0f) },
        { ColorStyleNames.PRIMARYTRANSPARENT, new Color(1f, 0.47f, 0f, 0.25f) },
        { ColorStyleNames.SECONDARY, new Color(0.4f, 0.4f, 0.42f) },
        { ColorStyleNames.SECONDARYBACKGROUND, new Color(0.22f, 0.22f, 0.24f) },
        { ColorStyleNames.SECONDARYTRANSPARENT, new Color(0.4f, 0.4f, 0.42f, 0.25f) },
        { ColorStyleNames.ACCENT, new Color(1f, 0.6f, 0.2f) },
        { ColorStyleNames.ACCENTBACKGROUND, new Color(0.35f, 0.18f, 0.05f) },
        { ColorStyleNames.TEXTNORMAL, new Color(0.85f, 0.85f, 0.85f) },
        { ColorStyleNames.TEXTHIGHLIGHT, Color.white },
        { ColorStyleNames.TEXTSUBTLE, new Color(0.55f, 0.55f, 0.57f) },
        { ColorStyleNames.TEXTBLACK, Color.black },
        { ColorStyleNames.BORDERNORMAL, new Color(0.3f, 0.3f, 0.32f) },
        { ColorStyleNames.BORDERSUBTLE, new Color(0.2f, 0.2f, 0.21f) },
        { ColorStyleNames.BORDERBLACK, Color.black },
        { ColorStyleNames.BACKGROUND, new Color(0.09f, 0.09f, 0.1f) },
        { ColorStyleNames.BACKGROUNDSECONDARY, new Color(0.13f, 0.13f, 0.14f) },
        { ColorStyleNames.BORDERSURFACE, new Color(0.16f, 0.16f, 0.17f) },
        { ColorStyleNames.FULLTRANSPARENT, Color.clear },
        { ColorStyleNames.LEDDEFAULTORANGE, new Color(1f, 0.5f, 0f) },
        { ColorStyleNames.SLIDERGRADIENTDARK, new Color(0.6f, 0.25f, 0f) },
        { ColorStyleNames.SLIDERGRADIENTLIGHT, new Color(1f, 0.6f, 0.2f) },
        { ColorStyleNames.BSTRANSPARENT, new Color(0.09f, 0.09f, 0.1f, 0.8f) },
        { ColorStyleNames.INFONORMAL, new Color(0.3f, 0.6f, 1f) },
        { ColorStyleNames.INFOERRORMINOR, new Color(1f, 0.75f, 0.1f) },
        { ColorStyleNames.INFOERRORSEVERE, new Color(0.9f, 0.2f, 0.2f) },
        { ColorStyleNames.INFOCONFIRMATION, new Color(0.25f, 0.75f, 0.3f) },
        { ColorStyleNames.BACKGROUNDFADE, new Color(0f, 0f, 0f, 0.6f) }
    };

    public Color GetColorFromStyle(ColorStyleNames colorStyleName)
    {
        // Throws KeyNotFoundException for a member missing from the table, so each new
        // ColorStyleNames member needs an entry. Components run from 0 to 1 with alpha 1 unless
        // given; PRIMARY (1, 0.47, 0) is about 255, 120, 0 in bytes.
        return colorStyles[colorStyleName];
    }
}
