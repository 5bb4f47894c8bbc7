using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A slider whose value runs from 0 to 1. Actions run on every change and once more when the
/// pointer is released; the string an action returns becomes the value label (null keeps it).
/// With a pipCount above 1 the value snaps to that many evenly spaced positions.
/// </summary>
public class SliderHandler : MonoBehaviour, IPointerUpHandler
{
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI sliderValueText;

    public int pipCount = 0;

    private List<Func<float, string>> sliderActions = new List<Func<float, string>>();
    private List<Func<float, string>> sliderActionsDragEnd = new List<Func<float, string>>();

    public float sliderValue
    {
        get
        {
            return slider.value;
        }
    }

    private void Awake()
    {
        slider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    /// <summary>
    /// noUpdate sets the value without running the actions; forceUpdate runs them even when the
    /// value did not change.
    /// </summary>
    public void SetSliderValue(float value, bool noUpdate = false, bool forceUpdate = false)
    {
        float oldValue = slider.value;
        slider.SetValueWithoutNotify(SnapToPips(value));

        if (noUpdate == false && (forceUpdate || Math.Abs(oldValue - slider.value) > float.Epsilon))
        {
            RunSliderActions(sliderActions);
        }
    }

    public void AddToSliderDelegate(Func<float, string> action)
    {
        sliderActions.Add(action);
    }

    public void AddToSliderDelegateDragEnd(Func<float, string> action)
    {
        sliderActionsDragEnd.Add(action);
    }

    private void OnSliderValueChanged(float value)
    {
        float snappedValue = SnapToPips(value);
        if (Math.Abs(snappedValue - value) > float.Epsilon)
        {
            // Writing the snapped value raises the change event again, which then runs the actions.
            slider.value = snappedValue;
            return;
        }

        RunSliderActions(sliderActions);
    }

    public void OnSliderValueChangedPointerUp()
    {
        RunSliderActions(sliderActionsDragEnd);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnSliderValueChangedPointerUp();
    }

    private float SnapToPips(float value)
    {
        if (pipCount < 2)
        {
            return value;
        }

        int steps = pipCount - 1;
        return Mathf.RoundToInt(value * steps) / (float)steps;
    }

    private void RunSliderActions(List<Func<float, string>> actions)
    {
        foreach (var action in actions.ToArray())
        {
            string valueString = action(slider.value);
            if (valueString != null)
            {
                sliderValueText.text = valueString;
            }
        }
    }
}
