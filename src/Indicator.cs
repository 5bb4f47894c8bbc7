using UnityEngine;

/// <summary>
/// Lights up on a wheel button graphic while its input is active. An analog input also keeps its
/// value from 0 to 1.
/// </summary>
public class Indicator : MonoBehaviour
{
    [SerializeField] private GameObject indicatorGraphics;

    public float analogValue = 0;

    public void SetState(bool state)
    {
        indicatorGraphics.SetActive(state);
    }

    public void SetAnalogValue(float value)
    {
        analogValue = Mathf.Clamp(value, 0, 1);
    }
}
