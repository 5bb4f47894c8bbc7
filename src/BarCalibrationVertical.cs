/*
 * Each frame, caps the two interactable sliders at their configured maximum values, so dragging
 * one past its cap snaps it back.
 */
using UnityEngine;
using UnityEngine.UI;


public class BarCalibrationVertical : MonoBehaviour
{
    public Slider SliderMain;
    public Slider SliderTransparent;
    public Slider SliderInteractableMax; //highest value
    public Slider SliderInteractableMin; //lowest value
    public int SliderInteractableMaxMaxValue;
    public int SliderInteractableMinMaxValue;

    // Update is called once per frame
    void Update()
    {
        // Only upper bounds are enforced; with a cap of 80, a value of 95 becomes 80 while 10
        // stays.
        if (SliderInteractableMax.value > SliderInteractableMaxMaxValue)
        {
            SliderInteractableMax.value = SliderInteractableMaxMaxValue;
        }

        if(SliderInteractableMin.value > SliderInteractableMinMaxValue)
        {
            SliderInteractableMin.value = SliderInteractableMinMaxValue;
        }
    }
}
