using UnityEngine;

/// <summary>
/// The response-curve sliders of the pedals panel. FillupLineChartMap holds a reference to it;
/// nothing calls it yet.
/// </summary>
public class ResponseCurveSliderController : MonoBehaviour
{
}
