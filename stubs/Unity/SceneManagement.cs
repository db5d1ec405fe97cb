// Stand-in for Unity (engine stand-in, see README.md): Scene, SceneManager, LoadSceneMode, AsyncOperation; scenes are built by the start's registered code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Every operation here completes at once.</summary>
    public class AsyncOperation { }
}

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public string name;
        public bool loaded;
        public readonly List<GameObject> roots = new List<GameObject>();   // root objects in hierarchy order
    }

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public bool IsValid() => data != null && data.loaded;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(g => !g.isDestroyed).ToArray();

        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.data, b.data);
        public static bool operator !=(Scene a, Scene b) => !ReferenceEquals(a.data, b.data);
        public override bool Equals(object obj) => obj is Scene s && ReferenceEquals(data, s.data);
        public override int GetHashCode() => data == null ? 0 : RuntimeHelpers.GetHashCode(data);
    }

    public static class SceneManager
    {
        static readonly List<SceneData> loaded = new List<SceneData>();
        static SceneData active, ddol, building;
        static SceneData orphan = new SceneData();   // objects made while no scene exists

        internal static SceneData SceneForNewObject() => building ?? active ?? orphan;

        internal static IEnumerable<SceneData> AllScenes()
        {
            foreach (var s in loaded.ToArray()) yield return s;
            if (ddol != null) yield return ddol;
            yield return orphan;
        }

        /// <summary>The loaded scenes, and the DontDestroyOnLoad scene (last) once something was kept.</summary>
        public static int sceneCount => loaded.Count + (ddol != null ? 1 : 0);

        public static Scene GetSceneAt(int index)
        {
            if (index >= 0 && index < loaded.Count) return new Scene(loaded[index]);
            if (index == loaded.Count && ddol != null) return new Scene(ddol);
            throw new ArgumentException("Invalid scene index: " + index);
        }

        public static Scene GetActiveScene() => new Scene(active);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !loaded.Contains(scene.data)) return false;
            active = scene.data;
            return true;
        }

        /// <summary>A loaded scene of that name, else an invalid Scene.</summary>
        public static Scene GetSceneByName(string name)
        {
            return new Scene(loaded.FirstOrDefault(d => d.name == name));
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>Builds the scene at once with the code registered by Engine.RegisterScene; objects made meanwhile belong to it.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var build = Engine.Builder(sceneName);
            if (build == null)
            {
                Debug.Log("Scene '" + sceneName + "' couldn't be loaded because it has not been registered (Engine.RegisterScene).");
                return;
            }
            // Unlike Unity, where LoadScene finishes in the next frame, the old scenes are
            // unloaded and the new one is built before this call returns.
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToArray()) Unload(s);
            var scene = new SceneData { name = sceneName, loaded = true };
            loaded.Add(scene);
            if (active == null) active = scene;
            var outer = building;
            building = scene;
            try { build(); }
            finally { building = outer; }
        }

        /// <summary>Queues the scene's objects for destroy and drops the scene from the loaded list at once.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            Unload(scene.data);
            return new AsyncOperation();
        }

        static void Unload(SceneData s)
        {
            if (s == null || !s.loaded || s == ddol) return;
            s.loaded = false;
            loaded.Remove(s);
            foreach (var root in s.roots.ToArray()) Object.Destroy(root);
            if (active == s) active = loaded.FirstOrDefault();
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null) throw new ArgumentException("The GameObject to move is null.");
            if (go.rt.m_Parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            if (!scene.IsValid()) throw new ArgumentException("The scene to move to is not valid.");
            MoveRoot(go, scene.data);
        }

        static void MoveRoot(GameObject go, SceneData to)
        {
            go.ownScene?.roots.Remove(go);
            go.ownScene = to;
            to.roots.Add(go);
        }

        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (go == null) return;
            if (go.rt.m_Parent != null)
            {
                Debug.Log("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (ddol == null) ddol = new SceneData { loaded = true };
            MoveRoot(go, ddol);
        }

        internal static void ResetScenes()
        {
            loaded.Clear();
            active = ddol = building = null;
            orphan = new SceneData();
        }
    }
}
