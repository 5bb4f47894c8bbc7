using System;
using System.Linq;
using AwesomeCharts;
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The response-curve chart of the pedals panel and the pedals' curves. The chart and its point
/// fields show the curve the selected pedals hold for the chosen pin. When the chart's points
/// change (typed into a point field, or set by FillupLineChartMap), their values become the pin's
/// curve outputs, which are sent and saved after the holder's delay.
/// </summary>
public class ResponseCurveSliderController : MonoBehaviour
{
    public LineChart chart;
    public InputField[] pointFields;
    public PedalDeviceHolder deviceHolder;
    public int pin;

    private RenroTorPedal pedal;
    private float[] shownPoints;
    private volatile bool pedalCurveChanged;

    private void OnEnable()
    {
        pedal = deviceHolder.selectedPedal;
        if (pedal == null)
        {
            return;
        }
        pedal.propertyChangedEvent += OnPropertyChanged;
        ShowPedalCurve();
    }

    private void OnDisable()
    {
        if (pedal != null)
        {
            pedal.propertyChangedEvent -= OnPropertyChanged;
        }
    }

    /// <summary>
    /// The pin the chart shows and edits, as PedalPin.
    /// </summary>
    public void SetPin(int pinNumber)
    {
        pin = pinNumber;
        ShowPedalCurve();
    }

    private void Update()
    {
        if (pedal == null)
        {
            return;
        }
        if (pedalCurveChanged)
        {
            pedalCurveChanged = false;
            ShowPedalCurve();
            return;
        }

        var points = ChartPoints();
        if (points.SequenceEqual(shownPoints))
        {
            return;
        }
        shownPoints = points;
        var curve = (byte[,])pedal.analogSettings.AnalogPins[pin].ResponseCurve.Clone();
        for (int i = 0; i < points.Length; i++)
        {
            curve[0, i] = (byte)Math.Max(0, Math.Min(100, Math.Round(points[i])));
        }
        pedal.analogService.SetFullResponseCurve(pin, curve);
        deviceHolder.StartSaveCoroutine();
    }

    private void ShowPedalCurve()
    {
        if (pedal == null)
        {
            return;
        }
        shownPoints = pedal.analogSettings.AnalogPins[pin].ResponseCurve.GetRow(0).Select(output => (float)output).ToArray();
        chart.editentry(shownPoints);
        for (int i = 0; i < pointFields.Length && i < shownPoints.Length; i++)
        {
            pointFields[i].text = shownPoints[i].ToString();
        }
    }

    private float[] ChartPoints()
    {
        var set = chart.GetChartData().DataSets[0];
        return Enumerable.Range(0, shownPoints.Length).Select(i => set.GetEntryAt(i).Value).ToArray();
    }

    /// <summary>
    /// On the pedals' thread: only records that the chart must show the pin's new curve.
    /// </summary>
    private void OnPropertyChanged(object sender, DevicePropertyEventArgs args)
    {
        if (args.property == DevicePropertyEventType.ResponseCurve && args.pin == pin)
        {
            pedalCurveChanged = true;
        }
    }
}
