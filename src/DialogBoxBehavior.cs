/*
 * Drives one dialog instance whose behavior is chosen by the serialized DialogType. Start focuses
 * the input field for text entry dialogs or hooks the yes button to the checkbox actions for
 * warning dialogs, and Update maps Enter and Escape each frame to yes, no or close depending on
 * the type. Notification dialogs count dialogTime down and destroy themselves when it runs out.
 * Closing always destroys the dialog's whole game object. The setters fill optional text fields
 * and localized button labels, logging a warning when this dialog lacks the element, and callers
 * attach further behavior through the returned buttons, the input field and AddCheckBoxAction.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class DialogBoxBehavior : MonoBehaviour
{
    [SerializeField] private float dialogTime;
    /// <summary>
    /// Read in Start and in every Update; changing it after Start does not add or remove the yes
    /// button listener set up there.
    /// </summary>
    [SerializeField] private DialogType DialogType;

    [SerializeField] private Text dialogText;
    [SerializeField] private Text titleText;
    [SerializeField] private Text subtitleText;
    [SerializeField] private Text dialogTitle;
    [SerializeField] private LocalizeStringEvent ButtonOkText;
    [SerializeField] private LocalizeStringEvent ButtonCancelText;

    [SerializeField] private TMP_InputField inputField;

    [SerializeField] private Button userAskButtonYes;
    [SerializeField] private Button userAskButtonNo;
    [SerializeField] private ToggleButtonHandler userAskCheckBox;
    /// <summary>
    /// Each action receives the checkbox state when yes is clicked in a WarningUserAsk dialog; the
    /// list is read at click time, so actions added after Start are included. Duplicates are kept.
    /// </summary>
    List<Action<bool>> checkBoxActions = new List<Action<bool>>();
    
    void Start()
    {
        switch (DialogType)
        {
            case DialogType.EnterText:
                inputField.ActivateInputField();
                break;
            case DialogType.WarningUserAsk:
                // Added alongside any listeners that callers attach through GetUserAskButtonYes.
                userAskButtonYes.onClick.AddListener(() =>
                {
                    ActionUtil.RunActionListWithT(checkBoxActions, userAskCheckBox.GetButtonState());
                });
                break;
        }
    }
    // Update is called once per frame
    void Update()
    {
        switch (DialogType)
        {
            case DialogType.Notification:
                NotificationUpdateStep();
                break;
            case DialogType.Confirmation:
            {
                // Confirmation dialogs answer Enter with yes and ignore Escape.
                if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
                {
                    userAskButtonYes.onClick.Invoke();
                }

                break;
            }
            case DialogType.UserAsk:
            {
                // In UserAsk dialogs Escape destroys the dialog directly, so listeners on the no
                // button do not run.
                if (Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    CloseDialog();
                }

                if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
                {
                    userAskButtonYes.onClick.Invoke();
                }

                break;
            }
            case DialogType.EnterText:
            {
                if (Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    CloseDialog();
                }
                if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
                {
                    userAskButtonYes.onClick.Invoke();
                }
                break;
            }
            case DialogType.WarningUserAsk:
            {
                // WarningUserAsk dialogs route Escape through the no button so its listeners run,
                // and do not map Enter at all.
                if (Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    userAskButtonNo.onClick.Invoke();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the current frame, so the rest of this Update still runs.
    /// </summary>
    public void CloseDialog()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Example: with dialogTime 3 at 60 frames per second it drops about 0.0167 per frame and the
    /// dialog closes on the first frame after it reaches 0, about 180 frames later; a value of 0 or
    /// less closes it on the first Update.
    /// </summary>
    void NotificationUpdateStep()
    {
        if (dialogTime > 0)
        {
            dialogTime -= Time.deltaTime;
        }
        else
        {
            CloseDialog();
        }
    }

    public void SetDialogText(string text)
    {
        if (dialogText != null)
        {
            dialogText.text = text;
        }
        else
        {
            Debug.LogWarning("Dialog text is null. Are you sure this dialog supports dialog Text?");
        }
    }

    public void SetTitleText(string text)
    {
        if (titleText != null)
        {
            titleText.text = text;
        }
        else
        {
            Debug.LogWarning("Title text is null. Are you sure this dialog supports a title Text?");
        }
    }

    public void SetSubTitleText(string text)
    {
        if (subtitleText != null)
        {
            subtitleText.text = text;
        }
        else
        {
            Debug.LogWarning("Title text is null. Are you sure this dialog supports a title Text?");
        }
    }

    public void SetDialogTitleText(string text)
    {
        if (dialogTitle != null)
        {
            dialogTitle.text = text;
        }
        else
        {
            Debug.LogWarning("Title text is null. Are you sure this dialog supports a title Text?");
        }
    }

    /// <summary>
    /// Assigning StringReference and then calling RefreshString updates the label right away
    /// instead of waiting for the next locale change.
    /// </summary>
    public void SetButtonOKText(LocalizedString text)
    {
        if (ButtonOkText != null)
        {
            ButtonOkText.StringReference = text;
            ButtonOkText.RefreshString();
        }
        else
        {
            Debug.LogWarning("Button text is null. Are you sure this dialog supports a button Text?");
        }
    }
    
    public void SetButtonCancelText(LocalizedString text)
    {
        if (ButtonCancelText != null)
        {
            ButtonCancelText.StringReference = text;
            ButtonCancelText.RefreshString();
        }
        else
        {
            Debug.LogWarning("Button text is null. Are you sure this dialog supports a button Text?");
        }
    }
    
    /// <summary>
    /// Only notification dialogs read dialogTime, and calling this while one is counting restarts
    /// the countdown from the new value.
    /// </summary>
    public void SetDialogTime(float seconds)
    {
        dialogTime = seconds;
    }

    public TMP_InputField GetInputField()
    {
        return inputField;
    }

    public Button GetUserAskButtonYes()
    {
        return userAskButtonYes;
    }

    public Button GetUserAskButtonNo()
    {
        return userAskButtonNo;
    }


    public void OnDestroyButtonClick()
    {
        CloseDialog();
    }

    public void AddCheckBoxAction(Action<bool> action)
    {
        checkBoxActions.Add(action);
    }
}
