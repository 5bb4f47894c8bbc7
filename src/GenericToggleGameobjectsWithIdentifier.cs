using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows every GameObject tagged with one enum value and hides the rest. A value may tag several
/// objects.
/// </summary>
[Serializable]
public class GenericToggleGameobjectsWithIdentifier<T> where T : Enum
{
    [SerializeField] private List<GameObjectWithIdentifier<T>> gameObjects;

    public void SetActiveWithIdentifier(T identifier)
    {
        // An object listed under several values stays shown when any of them is the one given.
        foreach (var item in gameObjects)
        {
            item.gameObject.SetActive(gameObjects.Any(other => other.gameObject == item.gameObject && other.identifier.Equals(identifier)));
        }
    }
}
