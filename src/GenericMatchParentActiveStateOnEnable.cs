/*
 * Each time it is enabled, sets its GameObject's active state to the parent's activeInHierarchy.
 */
using UnityEngine;

public class GenericMatchParentActiveStateOnEnable : MonoBehaviour
{
    private void OnEnable()
    {
        gameObject.SetActive(transform.parent.gameObject.activeInHierarchy);
    }
}
