using System;
using System.Collections.Generic;

/// <summary>
/// Runs lists of subscriber actions. A list may change while it runs (an action can add or remove
/// itself), so a copy is iterated; a failing action is logged and the rest still run.
/// </summary>
public static class ActionUtil
{
    public static void RunActionList(List<Action> actions)
    {
        foreach (Action action in actions.ToArray())
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }
    }

    public static void RunActionListWithT<T>(List<Action<T>> actions, T value)
    {
        foreach (Action<T> action in actions.ToArray())
        {
            try
            {
                action?.Invoke(value);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }
    }
}
