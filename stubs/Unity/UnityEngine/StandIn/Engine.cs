// Part of the engine stand-in (stubs/Unity): the object registry, the message order, scenes, Destroy and the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class SceneRecord
    {
        internal readonly string name;
        internal bool built;
        internal readonly List<GameObject> templates = new List<GameObject>();

        internal SceneRecord(string name) { this.name = name; }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<SceneRecord> scenes = new List<SceneRecord>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<MonoBehaviour> enabledBehaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Action> sceneOperations = new List<Action>();
        static readonly HashSet<GameObject> dying = new HashSet<GameObject>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static SceneRecord building, activeScene;
        static bool focusSent;
        internal static volatile bool quitPending;
        internal static bool quitDone;

        // ---- objects and messages ----

        internal static void Created(GameObject g)
        {
            objects.Add(g);
            if (building == null && activeScene == null)
            {
                activeScene = new SceneRecord("") { built = true };
                scenes.Add(activeScene);
            }
            g.sceneRecord = building ?? activeScene;
        }

        // Whether the engine treats the object as running: in a built scene, active along its parents, not being destroyed.
        static bool Running(GameObject g)
        {
            if (g == null || g.destroyed) return false;
            Transform t = g.transform;
            while (true)
            {
                GameObject o = t.gameObject;
                if (!o.activeSelfValue || dying.Contains(o)) return false;
                if (t.parent == null) return !o.isTemplate && o.sceneRecord != null && o.sceneRecord.built && scenes.Contains(o.sceneRecord);
                t = t.parent;
            }
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray()) Refresh(c);
            foreach (Transform child in g.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        // Sends Awake, OnEnable or OnDisable as the component's state now asks.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.owner == null) return;
            if (!Running(c.owner))
            {
                if (c.enabledSent) Disable(c);
                if (c is MonoBehaviour m) Coroutines.StopAll(m);
                return;
            }
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed || !Running(c.owner)) return;
            }
            bool wanted = !(c is Behaviour b) || b.enabledValue;
            if (wanted && !c.enabledSent)
            {
                c.enabledSent = true;
                if (c is MonoBehaviour m) enabledBehaviours.Add(m);
                Send(c, "OnEnable");
            }
            else if (!wanted && c.enabledSent)
            {
                Disable(c);
            }
        }

        static void Disable(Component c)
        {
            c.enabledSent = false;
            if (c is MonoBehaviour m) enabledBehaviours.Remove(m);
            Send(c, "OnDisable");
        }

        static MethodInfo FindMessage(Type type, string name, Type[] args)
        {
            if (!messages.TryGetValue(type, out var table)) messages[type] = table = new Dictionary<string, MethodInfo>();
            if (table.TryGetValue(name, out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            return table[name] = m;
        }

        internal static object Send(Component c, string name, params object[] args)
        {
            Type[] types = Type.EmptyTypes;
            if (args.Length > 0) types = Array.ConvertAll(args, a => a.GetType());
            MethodInfo m = FindMessage(c.GetType(), name, types);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static bool HasMessage(Component c, string name, params Type[] args) => FindMessage(c.GetType(), name, args) != null;

        // Sends a message to every enabled MonoBehaviour (only those already started for the per-frame ones).
        internal static void Broadcast(string name, bool startedOnly, params object[] args)
        {
            foreach (MonoBehaviour m in enabledBehaviours.ToArray())
                if (m.enabledSent && (m.started || !startedOnly)) Send(m, name, args);
        }

        internal static IEnumerable<MonoBehaviour> EnabledBehaviours => enabledBehaviours.ToArray();

        // ---- destroy ----

        internal static void Destroy(Object o)
        {
            if (ReferenceEquals(o, null)) return;
            if (o is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                dying.Add(g);
                RefreshTree(g);
                var tree = new List<GameObject>();
                Collect(g, tree);
                foreach (GameObject x in tree)
                    foreach (Component c in x.components.ToArray())
                        if (c.awoken) Send(c, "OnDestroy");
                g.transform.parent?.children.Remove(g.transform);
                foreach (GameObject x in tree)
                {
                    foreach (Component c in x.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour m) Coroutines.StopAll(m);
                    }
                    x.destroyed = true;
                    objects.Remove(x);
                }
                dying.Remove(g);
            }
            else if (o is Component c)
            {
                if (c.enabledSent) Disable(c);
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                c.owner?.components.Remove(c);
                if (c is MonoBehaviour m) Coroutines.StopAll(m);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void Collect(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform child in g.transform.children) Collect(child.gameObject, list);
        }

        internal static List<GameObject> Roots(SceneRecord s)
            => objects.FindAll(g => g.transform.parent == null && !g.isTemplate && g.sceneRecord == s);

        internal static void DestroyAll()
        {
            foreach (SceneRecord s in scenes.ToArray()) Unload(s);
            foreach (GameObject g in objects.ToArray())
                if (g.transform.parent == null) DestroyNow(g);
            objects.Clear();
            scenes.Clear();
            activeScene = null;
            destroyQueue.Clear();
            sceneOperations.Clear();
            enabledBehaviours.Clear();
            Coroutines.Clear();
            focusSent = false;
            quitPending = false;
            quitDone = false;
        }

        // ---- scenes ----

        internal static void QueueSceneOperation(Action operation) => sceneOperations.Add(operation);

        internal static bool LoadScene(string name)
        {
            if (!builders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return false;
            }
            foreach (SceneRecord s in scenes.ToArray()) Unload(s);
            var record = new SceneRecord(name);
            scenes.Add(record);
            activeScene = record;
            SceneRecord previous = building;
            building = record;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = previous;
            }
            List<GameObject> roots = Roots(record);
            foreach (GameObject root in roots) Serializer.FillTree(root);
            foreach (GameObject template in record.templates) Serializer.FillTree(template);
            record.built = true;
            foreach (GameObject root in roots) RefreshTree(root);
            return true;
        }

        internal static SceneRecord FindScene(string name) => scenes.Find(s => s.name == name);

        internal static void Unload(SceneRecord s)
        {
            foreach (GameObject root in Roots(s)) DestroyNow(root);
            scenes.Remove(s);
            if (activeScene == s) activeScene = scenes.Count > 0 ? scenes[0] : null;
        }

        // ---- finding ----

        internal static GameObject Find(string path, bool activeOnly)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool fromRoot = path.StartsWith("/");
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || g.IsTemplate || (activeOnly && !g.activeInHierarchy)) continue;
                Transform t = g.transform;
                int i = parts.Length - 1;
                for (; i >= 0 && t != null && Named(t, parts[i]); i--) t = t.parent;
                if (i < 0 && (!fromRoot || t == null)) return g;
            }
            return null;
        }

        // A path part "name#n" is the n-th (from 0) of the children of one parent that share that name.
        static bool Named(Transform t, string part)
        {
            int hash = part.LastIndexOf('#');
            if (t.gameObject.name == part || hash < 0 || t.gameObject.name != part.Substring(0, hash) || t.parent == null) return t.gameObject.name == part;
            return int.TryParse(part.Substring(hash + 1), out int n) && t.parent.children.Where(c => c.gameObject.name == t.gameObject.name).ElementAtOrDefault(n) == t;
        }

        // ---- the frame ----

        internal static void Frame()
        {
            if (quitDone) return;
            foreach (Action operation in sceneOperations.ToArray())
            {
                sceneOperations.Remove(operation);
                operation();
            }
            Time.BeginFrame();
            Input.BeginFrame();
            foreach (MonoBehaviour m in enabledBehaviours.ToArray())
            {
                if (!m.enabledSent || m.started) continue;
                m.started = true;
                if (Send(m, "Start") is IEnumerator routine) m.StartCoroutine(routine);
            }
            if (!focusSent)
            {
                focusSent = true;
                Broadcast("OnApplicationFocus", false, true);
            }
            // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times per
            // frame, as the fixed timestep asks.
            Broadcast("FixedUpdate", true);
            Coroutines.Run(Coroutines.Phase.FixedUpdate);
            Broadcast("Update", true);
            Coroutines.Run(Coroutines.Phase.Update);
            Broadcast("LateUpdate", true);
            // OnGUI is sent once per frame here; Unity calls it several times per frame, once for
            // each GUI event.
            Broadcast("OnGUI", true);
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
            if (quitPending) Quit();
        }

        internal static void Quit()
        {
            quitPending = false;
            if (quitDone || !Application.QuitAllowed()) return;
            Broadcast("OnApplicationQuit", false);
            PlayerPrefs.Save();
            foreach (SceneRecord s in scenes.ToArray()) Unload(s);
            quitDone = true;
        }
    }
}
