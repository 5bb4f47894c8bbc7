using System;
using System.Collections.Generic;

/// <summary>
/// The callbacks of a drop-down menu: item selected, trashed, renamed, and a name entered for a new item.
/// </summary>
public class DropDownActionCollection
{
    private readonly List<Action<int>> selectedActions = new List<Action<int>>();
    private readonly List<Action<int>> trashedActions = new List<Action<int>>();
    private readonly List<Action<int, string>> renamedActions = new List<Action<int, string>>();
    private readonly List<Action<string>> addActions = new List<Action<string>>();

    /// <summary>
    /// Null callbacks are skipped, so any of the four may be null.
    /// </summary>
    public void AddActionCollection(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        AddSelectedAction(selected);
        AddTrashedAction(trashed);
        AddRenamedAction(renamed);
        AddAddedAction(add);
    }

    public void RemoveActionCollection(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        RemoveSelectedAction(selected);
        RemoveTrashedAction(trashed);
        RemoveRenamedAction(renamed);
        RemoveAddedAction(add);
    }

    /// <summary>
    /// Adding the same delegate twice runs it twice; each Remove takes out one copy.
    /// </summary>
    public void AddSelectedAction(Action<int> selected)
    {
        if (selected != null) selectedActions.Add(selected);
    }

    public void AddTrashedAction(Action<int> trashed)
    {
        if (trashed != null) trashedActions.Add(trashed);
    }

    public void AddRenamedAction(Action<int, string> renamed)
    {
        if (renamed != null) renamedActions.Add(renamed);
    }

    public void AddAddedAction(Action<string> add)
    {
        if (add != null) addActions.Add(add);
    }

    public void RemoveSelectedAction(Action<int> selected)
    {
        // Matches by delegate equality, meaning the same method and target; a delegate not in the
        // list is ignored.
        selectedActions.Remove(selected);
    }

    public void RemoveTrashedAction(Action<int> trashed)
    {
        trashedActions.Remove(trashed);
    }

    public void RemoveRenamedAction(Action<int, string> renamed)
    {
        renamedActions.Remove(renamed);
    }

    public void RemoveAddedAction(Action<string> add)
    {
        addActions.Remove(add);
    }

    public void RunSelectedActions(int index)
    {
        ActionUtil.RunActionListWithT(selectedActions, index);
    }

    public void RunTrashedActions(int index)
    {
        ActionUtil.RunActionListWithT(trashedActions, index);
    }

    public void RunRenamedActions(int index, string newName)
    {
        // Runs over a copy, so a callback may add or remove callbacks; an exception is reported
        // and the rest still run.
        foreach (Action<int, string> action in renamedActions.ToArray())
        {
            try
            {
                action(index, newName);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }
    }

    public void RunAddActions(string newItemName)
    {
        ActionUtil.RunActionListWithT(addActions, newItemName);
    }
}
