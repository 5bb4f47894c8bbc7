/*
 * Collects debug strings queued through the static AddString and spreads them over several UI Text
 * panels once per frame. LateUpdate splits every queued string into lines and fills the panels in
 * order. It empties the queue, so each frame shows only the strings added since the last one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class DebugHandler : MonoBehaviour
{
    private static List<String> debugStringList = new List<String>();
    public static int maxDebugLines = 38;
    private static String debugString;
    public Text[] debugText;
    public static Text[] debugTextStatic;
    public GameObject debugPanel;
    static StringBuilder stringBuilder;
  

    // Use this for initialization
    void Start()
    {
        // The static Text array and builder are set here, so CompileStringLists needs Start to
        // have run first.
        debugTextStatic = debugText;
        stringBuilder = new StringBuilder();
    }

    // Update is called once per frame
    private void LateUpdate()
    {
        CompileStringLists();
    }

    private static void CompileStringLists()
    {
      
        int i = 0;
        int indexDebugText = 0;
        foreach (string str in debugStringList)
        {
            foreach (var sub in str.Split('\n'))
            {
                i++;
                stringBuilder.Append(sub + Environment.NewLine);

                // A panel is flushed once its line count exceeds maxDebugLines, so with 38 each
                // full panel holds 39 lines.
                if (i > maxDebugLines)
                {
                    ApplyStringLists(indexDebugText, stringBuilder.ToString());
                    stringBuilder.Clear();
                    i = 0;
                    indexDebugText++;
                }
            }
        }
        debugStringList.Clear();

        // update last string
        ApplyStringLists(indexDebugText, stringBuilder.ToString());
        stringBuilder.Clear();
        indexDebugText++;

        // clear out remaining texts
        for (; indexDebugText < debugTextStatic.Length; indexDebugText++)
        {
            ApplyStringLists(indexDebugText, "");

        }
    }

    private static void ApplyStringLists(int index, string str)
    {
        // Text beyond the last panel is dropped.
        if (debugTextStatic.Length <= index)
        {
            return;
        }
        debugTextStatic[index].text = str;
    }

    public static void AddString(String str)
    {
        debugStringList.Add(str);
    }

    public void ToggleDebugPanel()
    {
        debugPanel.SetActive(!debugPanel.activeSelf);
    }
}
