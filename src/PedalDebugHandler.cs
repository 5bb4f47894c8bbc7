/*
 * Turns pedal property events into readable text for the debug panels. DecipherEvent formats the
 * event's value by property type and stores the text under a (pin, property) key. A newer event
 * for the same key replaces the older text. LateUpdate passes every non-empty stored text to
 * DebugHandler.AddString, which shows and clears it on its own LateUpdate. The dictionary and
 * builder are static and created in Awake, so DecipherEvent needs an Awake to have run.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.MelteNo.DataObjects;
using QuavaVex.Utils;
using UnityEngine;

public class PedalDebugHandler : MonoBehaviour
{
    /// <summary>
    /// Holds the latest text per pin and property. It is concurrent, so writes and the LateUpdate
    /// reads can happen on different threads.
    /// </summary>
    static ConcurrentDictionary<KeyValuePair<PedalPin, DevicePropertyEventType>, string> eventDictionary;
    static int framesToSkip = 30;
    static int skippedFrames = 0;

    private static KeyValuePair<PedalPin, DevicePropertyEventType> valuePair;

    static System.Text.StringBuilder sb;
    static PedalInputHolder[] pedalInputHolder;

    // Start is called before the first frame update
    void Awake()
    {
        eventDictionary = new ConcurrentDictionary<KeyValuePair<PedalPin, DevicePropertyEventType>, string>();
        sb = new System.Text.StringBuilder();
    }

    public static void DecipherEvent(DevicePropertyEventArgs e)
    {
        // The pin number is cast to PedalPin and paired with the property type to form the
        // dictionary key.
        valuePair = new KeyValuePair<PedalPin, DevicePropertyEventType>((PedalPin)e.pin, e.property);
        // The builder is shared and static. It is cleared on each call, so only the text for the
        // current event is built.
        sb.Clear();
        // Property types without a case keep this empty string. LateUpdate then skips the entry.
        string tempStr = "";

        switch (e.property)
        {
            case DevicePropertyEventType.CalibrationMax:
            case DevicePropertyEventType.CalibrationMin:
            case DevicePropertyEventType.DeadzoneMax:
            case DevicePropertyEventType.DeadzoneMin:
                // These four properties carry a single number, shown as an int.
                tempStr = "" + (int)e.value;
                break;
            case DevicePropertyEventType.CalibrationsAndDeadzones:
                // Each case casts e.value to the type it expects; any other type throws
                // InvalidCastException.
                ReadOnlyAnalogPin analogPin = (ReadOnlyAnalogPin)e.value;
                string pedalString = ((PedalPin)e.pin).ToString();
                sb.Append("____________________\n");
                sb.Append(pedalString + " Pedal:\n");
                sb.Append(string.Format("Calibrated range:      {0}\n", analogPin.CalibratedRange));
                sb.Append(string.Format("Calibration max:       {0}\n", analogPin.CalibrationMax));
                sb.Append(string.Format("Calibration min:       {0}\n", analogPin.CalibrationMin));
                sb.Append(string.Format("Deadzone max:          {0}\n", analogPin.DeadzoneMax));
                sb.Append(string.Format("Deadzone max percent:  {0}\n", analogPin.DeadzoneMaxPercent));
                sb.Append(string.Format("Deadzone min:          {0}\n", analogPin.DeadzoneMin));
                sb.Append(string.Format("Deadzone min percent:  {0}\n", analogPin.DeadzoneMinPercent));
                sb.Append(string.Format("Response Curve Active: {0}\n", analogPin.ResponseCurveActive));
                tempStr = sb.ToString();
                break;
            case DevicePropertyEventType.RGB:
                System.Drawing.Color newColor = (System.Drawing.Color)e.value;
                tempStr = newColor.ToString();
                break;
            case DevicePropertyEventType.ClutchConnection:
                tempStr = string.Format("Clutch connection: {0}", e.value);
                break;
            case DevicePropertyEventType.ResponseCurve:
                string header = "Response Curve: ";
                sb.Append(header);
                byte[,] curve = (byte[,])e.value;
                // Writes each row as comma-separated bytes. It then adds a newline and spaces
                // equal to the header's 16 characters, so later rows line up under the first.
                // Example: rows {1,2} and {3,4} give "Response Curve: 1,2" and then "3,4" indented
                // by 16 spaces.
                for (int row = 0; row < curve.GetLength(0); row++)
                {
                    var values = curve.GetRow(row);
                    sb.Append(string.Join(",", values));
                    
                    sb.Append("\n");
                    sb.Append(' ', header.Length);
                }

                tempStr = sb.ToString();
                break;
            case DevicePropertyEventType.ResponseCurveActive:
                tempStr = string.Format("Response curve active: {0}", e.value);
                break;
            case DevicePropertyEventType.AnalogInput:
                pedalInputHolder = (PedalInputHolder[])e.value;
                var i = 0;
                foreach (var inputHolder in pedalInputHolder)
                {
                    // The array position picks the pedal: element 0 is titled with PedalPin value
                    // 0, element 1 with value 1.
                    PedalPin pedal = (PedalPin)i;
                    string pedalTitle = pedal.ToString();
                    sb.Append("____________________\n");
                    sb.Append("Pedal " + pedalTitle + ":\n");
                    sb.Append(string.Format("raw:            {0}\n", inputHolder.raw));
                    sb.Append(string.Format("linearized:     {0}\n", inputHolder.linearized));
                    sb.Append(string.Format("calibrated:     {0}\n", inputHolder.calibrated));
                    sb.Append(string.Format("deadzone:       {0}\n", inputHolder.deadzone));
                    sb.Append(string.Format("response curve: {0}\n", inputHolder.responseCurve));
                    // Set inside the loop from the whole builder, so after the last element it
                    // holds every pedal's block.
                    tempStr = sb.ToString();
                    i++;
                }

                break;
        }

        // Insert or overwrite; the update lambda ignores the old text.
        eventDictionary.AddOrUpdate(valuePair, tempStr,
            (key, existingValue) => tempStr);
    }

    void LateUpdate()
    {
        if (framesToSkip > skippedFrames)
        {
            skippedFrames = 0;
            foreach (KeyValuePair<PedalPin, DevicePropertyEventType> value in eventDictionary.Keys)
            {
                // Reads by key a second time, so it sees the newest value if another thread wrote
                // in between.
                if (eventDictionary[value] != "")
                {
                    DebugHandler.AddString(eventDictionary[value]);
                }
            }
        }

        skippedFrames++;
    }
}
