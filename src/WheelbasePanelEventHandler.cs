/*
 * Forwards the wheelbase panel's enable and disable events to the inspector-assigned
 * WheelbaseDataMediator, passing false on enable.
 */
using UnityEngine;

/// <summary>
/// Handles the wheelbase panel events
/// </summary>
public class WheelbasePanelEventHandler : MonoBehaviour
{
    #region VariableDeclaration

    [SerializeField] private WheelbaseDataMediator mediator;

    #endregion
    
    #region UnityMethods

    private void OnEnable()
    {
        mediator.WheelbaseOnEnable(false);
    }

    private void OnDisable()
    {
        mediator.WheelbaseOnDisable();
    }
    #endregion
}
