using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;


/// <summary>
/// A wrapper to handle forms functionality and dependencies in the application
/// </summary>
public static class NotifyIconWrapper
{
    private static System.Windows.Forms.NotifyIcon notifyIcon;
    private static IntPtr windowPointer;
    private static bool clickActionsAdded = false;
    private static string contextMenuExitString;

    private static List<Action> clickActions = new List<Action>();
    private static void RunClickActions(object sender, EventArgs e)
    {
        ActionUtil.RunActionList(clickActions);
    }
    
    private static List<Action> contextMenuExitActions = new List<Action>();
    
    public static void SetNotifyIconIcon(string iconPath)
    {
        Debug.LogError("Set Notify Icon");
        // The icon is created on the first call (and the first after a dispose), so
        // AddNotifyClickEventAction and the setters need this to have run first.
        if (notifyIcon == null)
        {
            Debug.LogError("No Notify Icon");
            notifyIcon = new System.Windows.Forms.NotifyIcon();
        }
        notifyIcon.Icon = new System.Drawing.Icon(iconPath);
        Debug.LogError("Notify Icon Set");
    }

    public static void AddNotifyClickEventAction(Action action)
    {
        // The shared handler is attached only once; later actions are just added to the list it
        // runs.
        if (!clickActionsAdded)
        {
            notifyIcon.Click += RunClickActions;
            clickActionsAdded = true;
        }
        // Adding an action twice is ignored, so each click runs it only once.
        if (!clickActions.Contains(action))
        {
            clickActions.Add(action);
        }
    }

    

    private static  void RunexitActions(object sender, EventArgs args)
    {
        ActionUtil.RunActionList(contextMenuExitActions);
    }

    public static void AddContextMenuExitAcion(Action action)
    {
        if (!contextMenuExitActions.Contains(action))
        {
            contextMenuExitActions.Add(action);
        }
    }

    public static void SetNotifyIconTooltip(string tooltip)
    {
        notifyIcon.Text = tooltip;
    }

    public static void SetNotifyIconVisible(bool visible)
    {
        notifyIcon.Visible = visible;
    }

    public static void SetWindowPointer(IntPtr ptr)
    {
        windowPointer = ptr;
    }

    public static IntPtr GetWindowPointer()
    {
        return windowPointer;
    }

    public static void SetContextMenuExitString(string text)
    {
        contextMenuExitString = text;
    }

    private static void EnableContextMenuStrip(string exitText)
    {
    }

    public static void DisposeNotifyIcon()
    {
        if (notifyIcon == null)
        {
            return;
        }
        // The reference is cleared after Dispose, so a later SetNotifyIconIcon creates a new icon
        // and the click handler is attached to it again.
        notifyIcon.Dispose();
        notifyIcon = null;
        clickActionsAdded = false;
    }
}
