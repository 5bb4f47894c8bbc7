/*
 * An immutable pair of a GameObject and the active state it should get, queued by
 * InputLockerManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameObjectAndEnableState
{
    public GameObject GameObject { get; }
    public bool Enabled { get; }

    public GameObjectAndEnableState(GameObject gameObject, bool enabled)
    {
        GameObject = gameObject;
        Enabled = enabled;
    }
}
