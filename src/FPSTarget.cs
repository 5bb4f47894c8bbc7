/*
 * Controls the frame rate cap: Awake turns vsync off and applies target, Start lifts the cap to
 * 1000 in the editor unless enableInEditor is set, and UpdateGraphicsMode switches between target
 * and targetLow outside the editor.
 */
using UnityEngine;

public class FPSTarget : MonoBehaviour
{
    public bool enableInEditor = false;
    public int target = 60;
    public int targetLow = 5;

    private void Awake()
    {
        // vSyncCount must be 0, otherwise Unity ignores targetFrameRate on most platforms.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = target;
    }

    private void Start()
    {
        if (!enableInEditor)
        {
            if (Application.isEditor)
            {
                Application.targetFrameRate = 1000;
            }
        }
    }

    private void Update()
    {
        
    }

    public void UpdateGraphicsMode(GraphicsMode mode)
    {
        // In the editor without enableInEditor, mode changes are ignored so the uncapped rate set
        // in Start stays.
        if (!Application.isEditor || enableInEditor)
        {
            switch (mode)
            {
                case GraphicsMode.lowImpact:
                    Application.targetFrameRate = targetLow;
                    QualitySettings.vSyncCount = 0;
                    break;
                case GraphicsMode.normal:
                    Application.targetFrameRate = target;
                    QualitySettings.vSyncCount = 0;
                    break;
            }
        }
    }
}
