/*
 * Keeps the latest throttle, brake and clutch values from Input System callbacks. Only throttle
 * input refreshes lastInputTimeStamp.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputPremiumPedal : MonoBehaviour
{
    public float throttle;
    public float brake;
    public float clutch;

    public float lastInputTimeStamp;

    
    public void OnThrottle(InputValue value)
    {
        throttle = value.Get<float>();
        // Unscaled real time, so it keeps advancing when Time.timeScale is 0.
        lastInputTimeStamp = Time.realtimeSinceStartup;
    }
    public void OnBrake(InputValue value)
    {
        brake = value.Get<float>();
    }
    public void OnClutch(InputValue value) 
    {
        clutch = value.Get<float>();
    }
}
