/*
 * Shows progress by setting the bar image's local x scale to the given value, without clamping; a
 * test flag cycles it from 0 to past 1 in steps of 0.005 per frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingBarHandler : MonoBehaviour
{
    [SerializeField] private Image loadingBar;

    [SerializeField] private bool testEnable;
    private float testValue;
    
    private void Update()
    {
        if (testEnable)
        {
            testValue += 0.005f;
            if (testValue > 1)
            {
                testValue = 0;
            }

            SetLoadingBarValueNormalized(testValue);
        }
    }

    public void SetLoadingBarValueNormalized(float normalizedValue)
    {
        loadingBar.rectTransform.localScale = new Vector3(normalizedValue, 1, 1);
    }
}
