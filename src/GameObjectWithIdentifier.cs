using System;
using UnityEngine;

/// <summary>
/// A GameObject tagged with an enum value, set in the inspector.
/// </summary>
[Serializable]
public class GameObjectWithIdentifier<T> where T : Enum
{
    public T identifier;
    public GameObject gameObject;
}
