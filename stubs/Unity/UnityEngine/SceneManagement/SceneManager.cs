// Part of the engine stand-in (stubs/Unity): SceneManager over the scenes registered as code (Host.RegisterScene).
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        // The scene is built at the start of the next frame, in place of the loaded ones; then the operation is done.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            Engine.QueueSceneOperation(() => operation.doneValue = Engine.LoadScene(sceneName));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneRecord record = Engine.FindScene(sceneName);
            if (record == null)
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            var operation = new AsyncOperation();
            Engine.QueueSceneOperation(() =>
            {
                Engine.Unload(record);
                operation.doneValue = true;
            });
            return operation;
        }

        public static Scene GetActiveScene()
            => Engine.activeScene == null ? default(Scene) : new Scene { name = Engine.activeScene.name };
    }
}
