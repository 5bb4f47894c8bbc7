/*
 * Drives a single input-blocking overlay with a title, message text, spinner and loading bar.
 * Awake registers the first instance as the static instance and records the Unity main thread.
 * Each plain static setter checks that it runs on that thread and otherwise only logs through
 * ErrorInformer. The Async variants can be called from any thread: visibility changes go into a
 * concurrent queue, and the loading bar value and message text go into a value plus a pending
 * flag, all applied by Update on the main thread in the next frame. Disabling the overlay also
 * resets its child elements to their default visibility.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuavaVex.Services;


public class InputLockerManager : MonoBehaviour
{

    [SerializeField] private RandomStringInText messageText;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private LoadingBarHandler loadingBarHandler;
    [SerializeField] private GameObject spinner;
    [SerializeField] private GameObject inputLocker;
    
    /// <summary>
    /// Set by the first instance to run Awake; the public static methods dereference it, so they
    /// need that Awake to have run.
    /// </summary>
    private static InputLockerManager _instance;
    /// <summary>
    /// Recorded in Awake and null until then; while it is null IsCallerMainThread returns false, so
    /// every synchronous setter refuses.
    /// </summary>
    public static Thread MainThread { get; private set; }
    
    public static InputLockerManager instance { get { return _instance; } }
    
    /// <summary>
    /// Pending visibility changes from the Async methods; the concurrent queue lets other threads
    /// enqueue while Update dequeues on the main thread, oldest change first.
    /// </summary>
    private readonly ConcurrentQueue<GameObjectAndEnableState> _elementChangeQueue = new ConcurrentQueue<GameObjectAndEnableState>();

    private void Awake()
    {
        SingletonInstanceCheck();
        // Awake runs on the Unity main thread, so this is the thread that the synchronous methods
        // compare against.
        MainThread = Thread.CurrentThread;
    }
    
    private void Update()
    {
        while (_elementChangeQueue.Count != 0)
        {
            GameObjectAndEnableState gameObjectAndEnableState;
            if (_elementChangeQueue.TryDequeue(out gameObjectAndEnableState))
            {
                // A queued disable of the overlay itself goes through DisableInputLocker, so the
                // child elements are reset to their defaults just as in a synchronous disable;
                // enabling needs no reset.
                if (gameObjectAndEnableState.GameObject == inputLocker)
                {
                    if (gameObjectAndEnableState.Enabled == false)
                    {
                        DisableInputLocker();
                    }
                    else
                    {
                        gameObjectAndEnableState.GameObject.SetActive(gameObjectAndEnableState.Enabled);
                    }
                    continue;
                }
                gameObjectAndEnableState.GameObject.SetActive(gameObjectAndEnableState.Enabled);
            }
        }
        // Only the latest value set since the previous frame is applied; for example, async calls
        // with 0.2 and then 0.5 in one frame show only 0.5.
        if (updateLoadingBarValue)
        {
            updateLoadingBarValue = false;
            SetLoadingBarValueNormalized(loadingBarValueNew);
        }
        if (setMessageText)
        {
            setMessageText = false;
            // A null string is written as empty text.
            messageText.text.text = messageTextString ?? string.Empty;
        }
    }

    public static void EnableInputLocker()
    {
        // Off the main thread, or before Awake has recorded it, the call is logged with the
        // current stack trace and ignored; EnableInputLockerAsync is the cross-thread route.
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        instance.inputLocker.SetActive(true);
    }
    
    public static void EnableInputLockerAsync()
    {
        // Works from any thread; the change takes effect in the next Update.
        instance._elementChangeQueue.Enqueue(new GameObjectAndEnableState(instance.inputLocker, true));
    }

    public static void DisableInputLocker()
    {
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        
        //reset all to default
        SetSpinnerEnable(true);
        SetTitleEnable(true);
        SetMessageTextEnable(true);
        // The loading bar defaults to hidden, so a caller that wants it must enable it again each
        // time the overlay is shown.
        SetLoadingBarEnable(false);
        
        instance.inputLocker.SetActive(false);
    }
    
    public static void DisableInputLockerAsync()
    {
        // Update turns this into a DisableInputLocker call, so the default reset also happens on
        // the main thread.
        instance._elementChangeQueue.Enqueue(new GameObjectAndEnableState(instance.inputLocker, false));
    }
    
    private void SingletonInstanceCheck()
    {
        // A second instance destroys its own GameObject, and the first registered instance stays
        // the singleton.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }
    }
    
    // Message text
    //--------------------------------------------------------------------
    public static void SetMessageTextEnable(bool state)
    {
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        instance.messageText.gameObject.SetActive(state);
    }
    
    public static void SetMessageTextEnableAsync(bool state)
    {
        instance._elementChangeQueue.Enqueue(new GameObjectAndEnableState(instance.messageText.gameObject, state));
    }

    public static void SetMessageTextString(string text)
    {
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        instance.messageText.text.text = text;
    }
    
    /// <summary>
    /// Written by SetMessageTextStringAsync from any thread and applied once by Update; the string
    /// is stored before the flag is raised.
    /// </summary>
    private bool setMessageText;
    private string messageTextString;
    public static void SetMessageTextStringAsync(string text)
    {
        instance.messageTextString = text;
        instance.setMessageText = true;
    }
    //--------------------------------------------------------------------
    
    // Title
    //--------------------------------------------------------------------
    public static void SetTitleEnable(bool state)
    {
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        instance.title.gameObject.SetActive(state);
    }
    public static void SetTitleEnableAsync(bool state)
    {
        instance._elementChangeQueue.Enqueue(new GameObjectAndEnableState(instance.title.gameObject, state));
    }
    //--------------------------------------------------------------------

    // Loading Bar
    //--------------------------------------------------------------------
    public static void SetLoadingBarEnable(bool state)
    {
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        instance.loadingBarHandler.gameObject.SetActive(state);
    }
    public static void SetLoadingBarEnableAsync(bool state)
    {
        instance._elementChangeQueue.Enqueue(new GameObjectAndEnableState(instance.loadingBarHandler.gameObject, state));
    }
    //--------------------------------------------------------------------

    // Spinner
    //--------------------------------------------------------------------
    public static void SetSpinnerEnable(bool state)
    {
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        instance.spinner.SetActive(state);
    }
    public static void SetSpinnerEnableAsync(bool state)
    {
        instance._elementChangeQueue.Enqueue(new GameObjectAndEnableState(instance.spinner, state));
    }
    //--------------------------------------------------------------------
    
    // Set Loading Bar Value
    //--------------------------------------------------------------------
    private bool updateLoadingBarValue;
    /// <summary>
    /// The pending loading bar value for the next Update; setting it again before then replaces it.
    /// </summary>
    private float loadingBarValueNew;
    public static void SetLoadingBarValueNormalized(float normalizedValue)
    {
        if (IsCallerMainThread() == false)
        {
            ErrorInformer.AddMessageWithTrace("This method can only be called from the main thread!! Please call the async version instead", Environment.StackTrace);
            return;
        }
        // The value is passed through unchanged, and LoadingBarHandler scales the bar by it, so
        // values outside 0 to 1 are not clamped.
        instance.loadingBarHandler.SetLoadingBarValueNormalized(normalizedValue);
    }
    public static void SetLoadingBarValueNormalizedAsync(float normalizedValue)
    {
        instance.loadingBarValueNew = normalizedValue;
        instance.updateLoadingBarValue = true;
    }
    //--------------------------------------------------------------------
    
    private static bool IsCallerMainThread()
    {
        if (MainThread == null) return false;
        if (Thread.CurrentThread != MainThread)
        {
            return false;
        }
        return true;
    }
}
