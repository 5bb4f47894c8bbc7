using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds three slider references but has no behaviour.
/// </summary>
public class GenericSliderControl : MonoBehaviour
{

    Slider throttle;
    Slider brake;
    Slider clutch;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
