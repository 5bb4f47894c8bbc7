/*
 * Holds a single GameDataManager: Awake keeps the first instance, and Start resets global and sim
 * data before starting SimConnect, which stops when the application quits.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using UnityEngine;

public class GameDataManager : MonoBehaviour
{
    public static GameDataManager Instance { get; private set; }
    public bool enableGameData;

    private void Awake()
    {
        SingletonInstanceCheck();
    }

    private void Start()
    {
        GlobalData.Initialize();
        GlobalSimData.Clear();
        SimConnect.Start();
    }

    private void SingletonInstanceCheck()
    {
        // A later copy destroys its whole GameObject, so Instance keeps pointing at the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            Instance = this;
        }
    }

    private void OnApplicationQuit()
    {
        SimConnect.Stop();
    }
}
