using UnityEngine;

/// <summary>
/// Moves the pedals' 3D model; MoveToBaseTransform puts it back where the scene placed it.
/// </summary>
public class ModelHandlerPedals : MonoBehaviour
{
    private Vector3 baseLocalPosition;

    private void Awake()
    {
        baseLocalPosition = transform.localPosition;
    }

    public void MoveToBaseTransform()
    {
        transform.localPosition = baseLocalPosition;
    }
}
