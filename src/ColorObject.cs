using System;

/// <summary>
/// One set of colours for a UI element: each resource colours its target with its style.
/// </summary>
[Serializable]
public class ColorObject
{
    public ColorButton[] colorButtons;
    public ColorImage[] colorImages;
    public ColorText[] colorTexts;
    public ColorTextMesh[] colorTextMeshes;

    public void SetColors()
    {
        ApplyColors(colorButtons);
        ApplyColors(colorImages);
        ApplyColors(colorTexts);
        ApplyColors(colorTextMeshes);
    }

    private static void ApplyColors(ColorResource[] colorResources)
    {
        if (colorResources == null)
        {
            return;
        }
        foreach (ColorResource colorResource in colorResources)
        {
            colorResource.ApplyColor();
        }
    }
}
