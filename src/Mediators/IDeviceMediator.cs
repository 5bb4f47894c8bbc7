namespace Mediators
{
    /// <summary>
    /// The master mediator of a device panel, told when its content panel is shown or hidden.
    /// </summary>
    public interface IDeviceMediator
    {
        void OnPanelEnable();
        void OnPanelDisable();
    }
}
