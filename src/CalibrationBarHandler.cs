using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A bar from 0 to 1 with a draggable handle (the slider), two filled areas and a value label.
/// While the user drags, values set from code do not move the handle, so the handle stays under
/// the pointer; the drag-end actions run when the pointer is released.
/// </summary>
public class CalibrationBarHandler : MonoBehaviour, IPointerUpHandler
{
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI valueText;
    [SerializeField] private GameObject valueGraphics;
    /// <summary>
    /// Show how far each area reaches.
    /// </summary>
    [SerializeField] private Slider primaryAreaFill;
    [SerializeField] private Slider secondaryAreaFill;

    private Vector2 primaryArea = Vector2.zero;
    private Vector2 secondaryArea = Vector2.zero;

    private bool dragging = false;

    private List<Action<float>> calibrationBarChangedActions = new List<Action<float>>();
    private List<Action<float>> calibrationBarDragEndActions = new List<Action<float>>();

    private void Awake()
    {
        slider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    public void AddCalibrationBarChangedAction(Action<float> action)
    {
        calibrationBarChangedActions.Add(action);
    }

    public void AddCalibrationBarOnDragEndAction(Action<float> action)
    {
        calibrationBarDragEndActions.Add(action);
    }

    public void SetValue(float value)
    {
        if (dragging)
        {
            return;
        }

        slider.SetValueWithoutNotify(value);
    }

    public float GetValue()
    {
        return slider.value;
    }

    /// <summary>
    /// Areas are given as the part of the bar they cover, from and to between 0 and 1.
    /// </summary>
    public void SetPrimaryArea(float from, float to)
    {
        primaryArea = new Vector2(Mathf.Clamp(from, 0, 1), Mathf.Clamp(to, 0, 1));
        primaryAreaFill.SetValueWithoutNotify(primaryArea.y);
    }

    public void SetSecondaryArea(float from, float to)
    {
        secondaryArea = new Vector2(Mathf.Clamp(from, 0, 1), Mathf.Clamp(to, 0, 1));
        secondaryAreaFill.SetValueWithoutNotify(secondaryArea.y);
    }

    public void ClearBothAreas()
    {
        SetPrimaryArea(0, 0);
        SetSecondaryArea(0, 0);
    }

    public void SetValueString(string value)
    {
        valueText.text = value;
    }

    public void SetValueTextActive(bool active)
    {
        valueText.gameObject.SetActive(active);
    }

    public void SetValueGraphicsActive(bool active)
    {
        valueGraphics.SetActive(active);
    }

    private void OnSliderValueChanged(float value)
    {
        dragging = true;
        ActionUtil.RunActionListWithT(calibrationBarChangedActions, value);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (dragging == false)
        {
            return;
        }

        dragging = false;
        ActionUtil.RunActionListWithT(calibrationBarDragEndActions, slider.value);
    }
}
