/*
 * Handles a finished edit of one Y-value field in a six-point line chart, where xAxis chooses the
 * point. Start must run first: it finds the chart by name and hooks onEndEdit. Each edit is parsed
 * and compared with a snapshot of the chart's first data set. When the typed value passes a
 * neighbouring point, that point is moved to the same value and its field among a–f is rewritten.
 * The edited point is then sent to the chart through editYpoints.
 */
using AwesomeCharts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class EditLinePointYaxis : MonoBehaviour
{
    /// <summary>
    /// Fields a to f show entries 0 to 5, and they are rewritten whenever their entries are moved
    /// to follow this field.
    /// </summary>
    public InputField a;
    public InputField b;
    public InputField c;
    public InputField d;
    public InputField e;
    public InputField f;


    public GameObject LineChartObject;

    InputField InputfieldObject;

    LineChart TheLine;
    LineDataSet set;
    public string LineChartObjectName;

    /// <summary>
    /// Index of the point this field edits, from 0 to 5. It selects a branch below and becomes the
    /// x of the pair sent to the chart.
    /// </summary>
    public float xAxis;

    // Start is called before the first frame update
    void Start()
    {

        LineChartObject = GameObject.Find(LineChartObjectName);
        TheLine = LineChartObject.GetComponent<LineChart>();

        // Requires an InputField on this same GameObject. onEndEdit fires once per finished edit,
        // not on every keystroke.
        InputfieldObject = GetComponent<InputField>();
        InputfieldObject.onEndEdit.AddListener(delegate { LockInput(InputfieldObject); });
    }

    //check for input changes and adjust accordingly
    void LockInput(InputField input)
    {

        //float support for the inputfield; text that is no number (a lone "-") counts as empty
        if (!float.TryParse(input.text, out float f1))
            input.text = "";
        set = TheLine.GetChartData().DataSets[0];

        // Snapshot taken before any write, so every comparison below uses the values from the
        // start of the edit. The data set must hold at least six entries.
        float[] preVal = new float[6];
        preVal[0] = set.GetEntryAt(0).Value;
        preVal[1] = set.GetEntryAt(1).Value;
        preVal[2] = set.GetEntryAt(2).Value;
        preVal[3] = set.GetEntryAt(3).Value;
        preVal[4] = set.GetEntryAt(4).Value;
        preVal[5] = set.GetEntryAt(5).Value;

        //"simulator"-like behaviour for the line chart:
        if (input.text.Length > 0)
        {
            if (xAxis == 0)
            {
                // The first point accepts only values from 0 up to, but not including, 1. Anything
                // else becomes "0".
                if (f1 >= 1)
                    input.text = "0";
                else if (f1 < 0)
                    input.text = "0";
            }


            if (xAxis == 1)
            {

                // Example with entries 0,20,40,60,80,100 and xAxis 1: typing 70 lifts entry 2 to
                // 70 and, because 70 > 60, entry 3 as well. Typing 50 lifts only entry 2.
                if (f1 > preVal[2])
                {

                    c.text = f1.ToString();
                    set.GetEntryAt(2).Value = f1;

                    if (f1 > preVal[3])
                    {
                        d.text = f1.ToString();
                        set.GetEntryAt(3).Value = f1;
                    }
                }
                else if (f1 < 0)
                    input.text = "0";

                if (preVal[2] < preVal[1])
                {
                    b.text = f1.ToString();
                    set.GetEntryAt(2).Value = preVal[1];
                }

            }

            if (xAxis == 2)
            {

                if (f1 > preVal[3])
                {
                    d.text = f1.ToString();
                    set.GetEntryAt(3).Value = f1;

                    if (f1 > preVal[4])
                    {
                        e.text = f1.ToString();
                        set.GetEntryAt(4).Value = f1;
                    }

                }
                else if (f1 < preVal[1])
                {
                    b.text = f1.ToString();
                    set.GetEntryAt(1).Value = f1;
                }
            }

            if(xAxis == 3)
            {

                if (f1 > preVal[4])
                {
                    e.text = f1.ToString();
                    set.GetEntryAt(4).Value = f1;

                    if(f1 > preVal[5])
                    {
                        f.text = f1.ToString();
                        set.GetEntryAt(5).Value = f1;
                    }
                }
                else if(f1 < preVal[2])
                {
                    c.text = f1.ToString();
                    set.GetEntryAt(2).Value = f1;
                }
            }


            if (xAxis == 4)
            {
                // Text above 100 is clamped back to "100", and the last entry and its field
                // take the same 100.
                if (f1 > preVal[5] && f1 > 100)
                {
                    input.text = "100";
                    f.text = "100";
                    set.GetEntryAt(5).Value = 100;
                }
                else if (f1 > preVal[5] && f1 <= 100)
                {
                    f.text = f1.ToString();
                    set.GetEntryAt(5).Value = f1;
                }
                else if (f1 < preVal[3])
                {
                    d.text = f1.ToString();
                    set.GetEntryAt(3).Value = f1;
                }
            }

            if (xAxis == 5)
            {

                // The last point has no right neighbour, so only the 100 cap and the pull-down of
                // point 4 apply.
                if (f1 > 100)
                    input.text = "100";
                else if (f1 < preVal[4])
                {
                    e.text = f1.ToString();
                    set.GetEntryAt(4).Value = f1;
                    // Entry 3 is pulled down too, but field d keeps its old text.
                    if(f1 < preVal[3])
                        set.GetEntryAt(3).Value = f1;
                }

            }

            //string to float conversion again
            float fb1 = float.Parse(input.text);

            // Parsed again because the clamps above may have replaced the text. For example, xAxis
            // 0 with 1.5 typed leaves "0", so 0 is sent. x carries the point index and y the
            // value.
            Vector2 changeAtIndex = new Vector2(xAxis, fb1);

            TheLine.editYpoints(changeAtIndex);


        }
        else
        {
            if (input.text.Length == 0 || input.text == null)
            {
                // Empty or non-numeric input is shown as 0, and the chart is not updated for that
                // edit.
                input.text = "0";
            }
        }
    }
}
