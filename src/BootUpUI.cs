using System.Collections;
using System.Collections.Generic;
using QuavaVex.MelteNo;
using UnityEngine;
using UnityEngine.SceneManagement;


public class BootUpUI : MonoBehaviour
{

    private bool firstFrame = false;
    private bool loading = false;

    public string mainSceneName;

    public string loadingSceneName;

    void Start()
    {
        // Set the background thread load priority to the lowest level.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
    }

    // Update is called once per frame
    void Update()
    {
        // The first Update only sets the flag, so the resolution change and scene load happen one
        // frame later, after the boot screen has rendered once.
        if (firstFrame && !loading)
        {
            Screen.SetResolution(1280, 720, false);
            StartCoroutine(LoadAsyncScene());
            // Set right after starting the coroutine so the load is started only once, however
            // many frames it takes.
            loading = true;
        }
        else
        {
            firstFrame = true;
        }
    }

    IEnumerator LoadAsyncScene()
    {
        // The Application loads the Scene in the background as the current Scene runs.
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(mainSceneName);

        // Wait until the asynchronous operation has finished.
        while (!asyncLoad.isDone)
        {
            yield return null;
        }

        // The loading scene is unloaded only after the main scene has finished loading, so there
        // is never a frame with neither scene present.
        SceneManager.UnloadSceneAsync(loadingSceneName);
    }
}
