using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows the sub-panel of one enum value and hides the others.
/// </summary>
[Serializable]
public class SubPanelSelector<T> where T : Enum
{
    [SerializeField] private List<GameObjectWithIdentifier<T>> subPanels;

    public void SetPanelActive(T identifier)
    {
        // An object listed under several values stays shown when any of them is the one given.
        foreach (var subPanel in subPanels)
        {
            subPanel.gameObject.SetActive(subPanels.Any(other => other.gameObject == subPanel.gameObject && other.identifier.Equals(identifier)));
        }
    }
}
