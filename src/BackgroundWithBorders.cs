/*
 * Applies the assigned color object's colors once, on Start.
 */
using UnityEngine;
using UnityEngine.UI;


public class BackgroundWithBorders : MonoBehaviour
{
    public ColorObject colorObject;

    void Start()
    {
        colorObject.SetColors();
    }
}
