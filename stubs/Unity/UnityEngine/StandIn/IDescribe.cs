// Part of the engine stand-in (stubs/Unity): how a component shows its state in the console's `tree`.
namespace UnityEngine.StandIn
{
    public interface IDescribe
    {
        // A short state such as `text "Hello"` or `toggle on`; null to show nothing.
        string Describe();
    }
}
