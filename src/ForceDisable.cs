/*
 * Turns its own GameObject off every time it becomes enabled.
 */
using UnityEngine;

public class ForceDisable : MonoBehaviour
{
    private void OnEnable()
    {
        gameObject.SetActive(false);
    }
}
