// Part of the engine stand-in (stubs/Unity): UnityEngine.Assertions (imported by the scripts; failures are logged).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Debug.LogError("Assertion failed. " + message);
        }
    }
}
