using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A row of sliders, one per shift light, indexed from left to right. Every value a slider takes,
/// by dragging, by a preset or by the mirroring of the ruleset, is reported with the slider's
/// index to the drag actions; the drag-end actions run when the pointer is released.
/// </summary>
public class SliderGroupHandler : MonoBehaviour
{
    [SerializeField] private List<SliderHandler> sliders;

    private SliderGroupRuleset ruleset = SliderGroupRuleset.GetRulesetFromShiftLightSetting(ShiftLightDropdownSettings.LEFTTORIGHT);

    private List<Action<float, int>> sliderDragActions = new List<Action<float, int>>();
    private List<Action<float, int>> sliderDragEndActions = new List<Action<float, int>>();

    // Enabled (greyed) while the game sets the limits.
    private CanvasGroup greyed;

    private void Awake()
    {
        greyed = GetComponent<CanvasGroup>();
        for (int i = 0; i < sliders.Count; i++)
        {
            int index = i;
            sliders[i].AddToSliderDelegate(value =>
            {
                OnSliderDrag(value, index);
                return null;
            });
            sliders[i].AddToSliderDelegateDragEnd(value =>
            {
                OnSliderDragEnd(value, index);
                return null;
            });
        }
    }

    public void AddSliderDragAction(Action<float, int> action)
    {
        sliderDragActions.Add(action);
    }

    public void AddSliderDragEndAction(Action<float, int> action)
    {
        sliderDragEndActions.Add(action);
    }

    /// <summary>
    /// The ruleset places the next preset's values and, when mirrored, links each slider to its
    /// mirror image; the values stay as they are (see Update).
    /// </summary>
    public void SetNewRuleset(SliderGroupRuleset newRuleset, bool noUpdate = false)
    {
        ruleset = newRuleset;
    }

    /// <summary>
    /// While the game sets the limits (the group greyed by its CanvasGroup), the sliders keep their
    /// values in the ruleset's order, as the wheel has them, and report every value they move.
    /// </summary>
    private void Update()
    {
        if (greyed != null && greyed.enabled)
        {
            SetSliderValues(ruleset.ConvertValuesFromLeftToRightToRuleset(GetSliderValuesAsList().OrderBy(value => value).ToList()).ToArray());
        }
    }

    public void SetSliderValues(float[] values, bool noUpdate = false, bool forceUpdate = false)
    {
        for (int i = 0; i < values.Length && i < sliders.Count; i++)
        {
            SetSliderValueWithIndex(i, values[i], noUpdate, forceUpdate);
        }
    }

    public void SetSliderValuesLinear()
    {
        SetSliderValuesFromCurve(step => step);
    }

    public void SetSliderValuesExponential(float gamma)
    {
        SetSliderValuesFromCurve(step => (float)Math.Pow(step, gamma));
    }

    public void SetSliderValuesExponentialInverse(float gamma)
    {
        SetSliderValuesFromCurve(step => 1 - (float)Math.Pow(1 - step, gamma));
    }

    public List<float> GetSliderValuesAsList()
    {
        return sliders.Select(slider => slider.sliderValue).ToList();
    }

    public float GetHighestSliderValue()
    {
        return GetSliderValuesAsList().Max();
    }

    public int GetSliderWithHighestValueIndex()
    {
        var values = GetSliderValuesAsList();
        return values.IndexOf(values.Max());
    }

    public int GetSliderWithLowestValueIndex()
    {
        var values = GetSliderValuesAsList();
        return values.IndexOf(values.Min());
    }

    /// <summary>
    /// The curve maps the lights' turn, (n + 1) / count for the n-th light from the left, to its
    /// value; the ruleset then places the values on the lights.
    /// </summary>
    private void SetSliderValuesFromCurve(Func<float, float> curve)
    {
        var values = new List<float>(sliders.Count);
        for (int i = 0; i < sliders.Count; i++)
        {
            values.Add(Mathf.Clamp(curve((i + 1) / (float)sliders.Count), 0, 1));
        }

        values = ruleset.ConvertValuesFromLeftToRightToRuleset(values);
        for (int i = 0; i < sliders.Count; i++)
        {
            SetSliderValueWithIndex(i, values[i]);
        }
    }

    /// <summary>
    /// The slider's own actions stay silent; the group reports the value itself, so a value set
    /// from code reaches the drag actions once.
    /// </summary>
    private void SetSliderValueWithIndex(int index, float value, bool noUpdate = false, bool forceUpdate = false)
    {
        float oldValue = sliders[index].sliderValue;
        sliders[index].SetSliderValue(value, true);

        if (noUpdate == false && (forceUpdate || Math.Abs(oldValue - sliders[index].sliderValue) > float.Epsilon))
        {
            RunSliderActions(sliderDragActions, sliders[index].sliderValue, index);
        }
    }

    private void OnSliderDrag(float value, int index)
    {
        RunSliderActions(sliderDragActions, value, index);
        if (ruleset.IsMirrored)
        {
            int mirroredIndex = ruleset.GetMirroredIndex(index, sliders.Count);
            if (mirroredIndex != index)
            {
                SetSliderValueWithIndex(mirroredIndex, value);
            }
        }
    }

    private void OnSliderDragEnd(float value, int index)
    {
        RunSliderActions(sliderDragEndActions, value, index);
        if (ruleset.IsMirrored)
        {
            int mirroredIndex = ruleset.GetMirroredIndex(index, sliders.Count);
            if (mirroredIndex != index)
            {
                RunSliderActions(sliderDragEndActions, value, mirroredIndex);
            }
        }
    }

    private void RunSliderActions(List<Action<float, int>> actions, float value, int index)
    {
        foreach (var action in actions.ToArray())
        {
            action(value, index);
        }
    }
}
