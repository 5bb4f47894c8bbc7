/*
 * Prepares a device content panel each time it is enabled: it hides and then shows configured
 * object lists, moves the pedal model back to its base transform for pedal panels, and tells a
 * device mediator that the panel opened. The mediator is looked up on masterMediatorObject the
 * first time it is needed and cached, and OnDisable tells it that the panel closed. SelectPanel
 * shows one sub-panel by index and remembers it, so ReenableCurrentPanel can switch that sub-panel
 * off and on again.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Changes the use of the content panel for the used SimDevice.
/// </summary>
public class ContentPanelPedalsHandler : MonoBehaviour
{
    public ModelHandlerPedals modelHandlerPedals;
    
    public bool useDisableOnEnable = true;
    public bool useEnableOnEnable = true;
    public GameObject[] objectsToDisableOnEnable;
    public GameObject[] objectsToEnableOnEnable;

    public GameObject[] panels;

    public Mediators.IDeviceMediator masterMediator;

    public GameObject masterMediatorObject;

    public bool isPedals;

    /// <summary>
    /// The disable list runs before the enable list, so an object named in both ends up active.
    /// </summary>
    private void OnEnable()
    {
        if (useDisableOnEnable)
        {
            foreach (GameObject g in objectsToDisableOnEnable)
            {
                g.SetActive(false);
            }
        }

        if (useEnableOnEnable)
        {
            foreach (GameObject g in objectsToEnableOnEnable)
            {
                g.SetActive(true);
            }
        }

        if (isPedals)
        {
            modelHandlerPedals.MoveToBaseTransform();
        }

        // masterMediator has an interface type, which Unity does not serialize, so it is resolved
        // from masterMediatorObject on the first enable and kept afterwards.
        if(masterMediator == null)
        {
            TryGetMediatorInterface();
        }

        if(masterMediator != null)
        {
            masterMediator.OnPanelEnable();
        }
    }

    /// <summary>
    /// Used to get a mediator object that supports IDeviceMediator to be able to make calls on it.
    /// </summary>
    private bool TryGetMediatorInterface()
    {
        if (masterMediatorObject == null) return false;
        // GetComponent with an interface type returns the first component on the object that
        // implements it, or null.
        Component foundComponent = masterMediatorObject.GetComponent(typeof(Mediators.IDeviceMediator));
        if (foundComponent != null)
        {
            if (foundComponent is Mediators.IDeviceMediator foundInterface)
            {
                masterMediator = foundInterface;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// No lookup happens here, so if OnEnable never found a mediator, nothing is told about the
    /// disable.
    /// </summary>
    private void OnDisable()
    {
        if(masterMediator != null)
        {
            masterMediator.OnPanelDisable();
        }
    }

    /// <summary>
    /// index must lie within panels; all panels are hidden first so only the chosen one is left
    /// active.
    /// </summary>
    public void SelectPanel(int index)
    {
        foreach (GameObject g in panels)
        {
            g.SetActive(false);
        }

        panels[index].SetActive(true);
        _currentPanelIndex = index;
    }

    /// <summary>
    /// Defaults to 0, so ReenableCurrentPanel targets the first panel until SelectPanel is called.
    /// </summary>
    private int _currentPanelIndex;
    
    /// <summary>
    /// Switching the panel off and on runs its OnDisable and OnEnable again; a panel not active in
    /// the hierarchy is skipped so hidden panels are not turned on.
    /// </summary>
    public void ReenableCurrentPanel()
    {
        if (panels[_currentPanelIndex].activeInHierarchy)
        {
            panels[_currentPanelIndex].SetActive(false);
            panels[_currentPanelIndex].SetActive(true);
        }
    }
}
