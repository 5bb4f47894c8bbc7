using System;

/// <summary>
/// Shows the sub-panel of one enum value and hides the others.
/// </summary>
[Serializable]
public class SubPanelSelector<T> : GenericToggleGameobjectsWithIdentifier<T> where T : Enum
{
    public void SetPanelActive(T identifier)
    {
        SetActiveWithIdentifier(identifier);
    }
}
