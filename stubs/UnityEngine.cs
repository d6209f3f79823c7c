// Stand-in for the Unity engine's object model and frame loop. It is not Unity: it holds only what the
// game's scripts call, plus the host side (Engine) with which the example does the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o)
        {
            // Only this conversion treats a destroyed object as missing; with no == overload, a
            // destroyed object compared with null gives false here, unlike Unity, where it equals
            // null.
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        // Copies a GameObject with its children and components; references inside the copy point at the copy.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            // Passing a component throws InvalidCastException here, whereas Unity clones that
            // component's GameObject and returns the copied component.
            var copy = CopyTree((GameObject)original, null, map);
            foreach (var c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                Remap(c, map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var go in map.Values.OfType<GameObject>())
                Engine.scene.Add(go);
            copy.AwakeTree();
            return copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the original's name, whereas Unity adds "(Clone)" to the name of the
            // root copy.
            var go = (GameObject)src.MemberwiseClone();
            go.components = new List<Component>();
            go.isPrefab = false;
            map[src] = go;
            foreach (var comp in src.components)
            {
                // Every field is copied, unserialized ones too, and a component's own list fields
                // stay shared with the original; Unity copies only serialized fields and gives the
                // copy its own lists.
                var c = (Component)comp.MemberwiseClone();
                c.gameObject = go;
                c.OnCloned();
                go.components.Add(c);
                map[comp] = c;
                if (c is Transform t)
                {
                    go.transform = t;
                    t.parentT = parent;
                    if (parent != null) parent.children.Add(t);
                }
            }
            foreach (var child in src.transform.children)
                CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(c);
                    // A List of Objects is not remapped and still points into the original
                    // hierarchy, unlike Unity.
                    if (value is Object o && map.TryGetValue(o, out var mapped))
                        f.SetValue(c, mapped);
                    else if (value is Object[] arr && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        var copy = (Object[])arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy[i] != null && map.TryGetValue(copy[i], out var m)) copy[i] = m;
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        public static void Destroy(Object obj)
        {
            // Destruction is immediate and calls no OnDestroy; Unity destroys at the end of the
            // frame and calls OnDestroy.
            if (obj is GameObject go)
            {
                go.transform.parent = null;
                foreach (var g in go.Tree())
                {
                    g.destroyed = true;
                    Engine.scene.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        // There is only one scene here, so nothing is unloaded.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        bool active = true;
        internal bool isPrefab;
        internal List<Component> components = new List<Component>();

        public Transform transform { get; internal set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        // A RectTransform among the types becomes the object's transform, as on Unity's UI objects.
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Engine.scene.Add(this);
            foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            // Only Awake runs here; OnEnable and OnDisable are never called, not even by
            // SetActive, unlike Unity.
            if (activeInHierarchy && !isPrefab) Engine.AwakeOnce(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value)
                AwakeTree();
            else
                foreach (var mb in Tree().SelectMany(g => g.components).OfType<MonoBehaviour>())
                    mb.StopAllCoroutines();
        }

        internal void AwakeTree()
        {
            if (isPrefab || !activeInHierarchy) return;
            foreach (var c in components.ToList()) Engine.AwakeOnce(c);
            foreach (var child in transform.children.ToList()) child.gameObject.AwakeTree();
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Tree())
                    yield return g;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, unlike Unity, which throws.
            return Engine.scene.Where(g => g.tag == tag && g.activeInHierarchy && !g.isPrefab).ToArray();
        }

        // The host's physics events (OnCollisionEnter, OnTriggerStay, OnTriggerExit) arrive through this.
        public void SendMessage(string methodName, object value)
        {
            // A method name no component has is skipped silently, whereas Unity's SendMessage logs
            // an error by default.
            foreach (var c in components.ToList())
                Engine.Call(c, methodName, value);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool CompareTag(string tag)
        {
            return gameObject.tag == tag;
        }

        internal virtual void OnCloned()
        {
            awoken = started = false;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        class Routine
        {
            public IEnumerator body;
            public float wait;
            public int frame;
        }

        class Repeat
        {
            public string method;
            public float left, rate;
        }

        List<Routine> routines = new List<Routine>();
        List<Repeat> repeats = new List<Repeat>();

        internal override void OnCloned()
        {
            base.OnCloned();
            routines = new List<Routine>();
            repeats = new List<Repeat>();
        }

        // Runs to the first yield at once; null waits a frame, WaitForSeconds waits in scaled time.
        public void StartCoroutine(IEnumerator routine)
        {
            // The routine starts even on an inactive object, where Unity refuses with an error.
            var r = new Routine { body = routine };
            routines.Add(r);
            Advance(r);
        }

        public void StopAllCoroutines()
        {
            routines.Clear();
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            repeats.Add(new Repeat { method = methodName, left = time, rate = repeatRate });
        }

        void Advance(Routine r)
        {
            if (!r.body.MoveNext())
            {
                routines.Remove(r);
                return;
            }
            // Any other yielded value, a nested coroutine included, waits one frame, whereas Unity
            // waits for a nested coroutine to finish.
            var w = r.body.Current as WaitForSeconds;
            r.wait = w == null ? 0 : w.seconds;
            r.frame = Engine.frameCount;
        }

        internal void StepCoroutines()
        {
            foreach (var r in routines.ToList())
            {
                if (!routines.Contains(r) || r.frame == Engine.frameCount) continue;
                r.wait -= Time.deltaTime;
                if (r.wait <= 0) Advance(r);
            }
        }

        internal void StepInvokes()
        {
            foreach (var r in repeats.ToList())
            {
                r.left -= Time.deltaTime;
                if (r.left > 0) continue;
                r.left += r.rate;
                Engine.Call(this, r.method);
            }
        }
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPos;
        public Quaternion localRotation = Quaternion.identity;

        internal override void OnCloned()
        {
            base.OnCloned();
            children = new List<Transform>();
        }

        // Keeps the world position and rotation, as Unity's parent setter does.
        public Transform parent
        {
            get { return parentT; }
            set
            {
                var p = position;
                var r = rotation;
                if (parentT != null) parentT.children.Remove(this);
                parentT = value;
                if (value != null) value.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.position + parentT.rotation * localPos; }
            set { localPos = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public void Translate(float x, float y, float z)
        {
            position += rotation * new Vector3(x, y, z);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        }

        public Transform FindChild(string name)
        {
            // Only a direct child's exact name matches, so a path such as "a/b" finds nothing,
            // unlike Unity.
            return children.FirstOrDefault(c => c.gameObject.name == name);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    /// <summary>
    /// The host side: what the engine does and the example drives.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal static int frameCount;
        static List<Action> later = new List<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>An empty scene, cleared PlayerPrefs and the stand-ins as new.</summary>
        public static void Reset()
        {
            scene = new List<GameObject>();
            later = new List<Action>();
            Time.timeScale = 1;
            Input.acceleration = Vector3.zero;
            PlayerPrefs.DeleteAll();
            Resources.entries.Clear();
            Application.requestedLevel = Application.openedURL = null;
            UnityEngine.Advertisements.Advertisement.Reset();
            Plugins.Reset();
        }

        /// <summary>Keeps a GameObject and its children out of the scene, as a prefab to instantiate.</summary>
        public static void Prefab(GameObject go)
        {
            foreach (var g in go.Tree())
            {
                g.isPrefab = true;
                scene.Remove(g);
            }
        }

        /// <summary>Runs an answer of a stand-in at the start of the next frame.</summary>
        public static void NextFrame(Action action)
        {
            later.Add(action);
        }

        /// <summary>One frame: Start, Update, coroutines, invokes, LateUpdate.</summary>
        public static void Frame(float step)
        {
            frameCount++;
            Time.step = step;
            var due = later;
            later = new List<Action>();
            foreach (var a in due) a();
            foreach (var c in Live().Where(c => !c.started))
            {
                if (!Runs(c)) continue;
                c.started = true;
                Call(c, "Start");
            }
            var live = Live().Where(c => c.started).ToList();
            foreach (var c in live) if (Runs(c)) Call(c, "Update");
            foreach (var mb in live.OfType<MonoBehaviour>()) if (Runs(mb)) mb.StepCoroutines();
            foreach (var mb in live.OfType<MonoBehaviour>()) if (Runs(mb)) mb.StepInvokes();
            foreach (var c in live) if (Runs(c)) Call(c, "LateUpdate");
            Input.keysDown.Clear();
        }

        static List<Component> Live()
        {
            return scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(Runs).ToList();
        }

        static bool Runs(Component c)
        {
            return !c.destroyed && !c.gameObject.destroyed && c.gameObject.activeInHierarchy && !(c is Behaviour b && !b.enabled);
        }

        internal static void AwakeOnce(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Call(c, "Awake");
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            var key = (c.GetType(), name, args.Length);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                methods[key] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                // The exception leaves Frame and skips the rest of the frame; Unity logs an
                // exception from a script and goes on.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
