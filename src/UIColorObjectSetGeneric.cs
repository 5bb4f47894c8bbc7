/*
 * Reapplies the color object's colors each time this component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColorObjectSetGeneric : MonoBehaviour
{
    public ColorObject colorObject;

    void OnEnable()
    {
        colorObject.SetColors();
    }
}
