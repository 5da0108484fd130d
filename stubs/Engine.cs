// Stand-in for the UnityEngine runtime (objects, hierarchy, components, the frame loop). The
// engine is not part of this project and no registry serves it; this keeps only what the game's
// scripts, the other stand-ins and the example host call, doing that work for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>
    /// Runs a small object model and frame loop: objects register in shared root and behaviour
    /// lists, and Step walks these lists to call Awake, Start, Update, coroutines, Invokes and
    /// LateUpdate by reflection. Destroys queued by Destroy happen at the end of each Step.
    /// </summary>
    public class Object {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Transform parent) {
            GameObject copy = CopyTree(original);
            copy.transform.SetParent(parent, false);
            return copy;
        }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Instantiate(original, position, rotation, null);
        /// <summary>
        /// The rotation argument is ignored, unlike Unity, which applies it to the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent) {
            GameObject copy = Instantiate(original, parent);
            copy.transform.position = position;
            return copy;
        }

        // Copies the objects first, then every component's fields, pointing those that refer into
        // the original's tree at the copy's.
        static GameObject CopyTree(GameObject original) {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyObjects(original, map);
            foreach (var pair in map) {
                if (pair.Key is Component from) {
                    for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
                        // Private fields are copied too unless marked NonSerialized, whereas Unity
                        // copies only serialized fields.
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                            if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                            object value = f.GetValue(from);
                            f.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value);
                        }
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyObjects(GameObject original, Dictionary<Object, Object> map) {
            var copy = new GameObject(original.name, original.transform.GetType());
            copy.activeSelf = original.activeSelf;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1)) {
                map[c] = copy.AddComponent(c.GetType());
            }
            foreach (Transform child in original.transform.children) {
                CopyObjects(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        public static void Destroy(Object obj) {
            if (obj != null) SceneLoop.toDestroy.Add(obj);
        }

        /// <summary>
        /// Deletes at once but calls no OnDestroy, which Unity would call.
        /// </summary>
        public static void DestroyImmediate(Object obj) {
            if (obj == null) return;
            if (obj is GameObject go) {
                foreach (Transform child in go.transform.children.ToList()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.components) Forget(c);
                go.transform.SetParent(null, false);
                SceneLoop.roots.Remove(go.transform);
                go.destroyed = true;
            } else if (obj is Component c && !(c is Transform)) {
                c.gameObject.components.Remove(c);
                Forget(c);
            }
        }

        static void Forget(Component c) {
            c.destroyed = true;
            SceneLoop.behaviours.Remove(c);
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;

        public GameObject() : this("New Game Object") { }

        /// <summary>A RectTransform among the types replaces the Transform, as on UI objects.</summary>
        public GameObject(string name, params Type[] components) {
            this.name = name;
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            SceneLoop.roots.Add(transform);
            foreach (Type t in components.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes: unlike Unity, no OnEnable or OnDisable runs, and Awake waits for
        /// the next Step instead of running during this call, AddComponent or Instantiate.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour) SceneLoop.behaviours.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>This object's components, then those of its active children, depth first.</summary>
        public T[] GetComponentsInChildren<T>() {
            var found = new List<T>(components.OfType<T>());
            foreach (Transform child in transform.children) {
                if (child.gameObject.activeSelf) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }
    }

    public class Component : Object {
        [NonSerialized] public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component {
        [NonSerialized] Transform _parent;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Transform parent {
            get => _parent;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            Vector3 world = position;
            if (_parent != null) _parent.children.Remove(this); else SceneLoop.roots.Remove(this);
            _parent = newParent;
            if (newParent != null) newParent.children.Add(this); else SceneLoop.roots.Add(this);
            // Only position is kept, whereas Unity also keeps world rotation and scale.
            if (worldPositionStays) position = world;
        }

        public Vector3 position {
            // Parent rotation is not applied here, unlike Unity.
            get => _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition);
            set {
                if (_parent == null) { localPosition = value; return; }
                Vector3 d = value - _parent.position, s = _parent.lossyScale;
                localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            }
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches a direct child's name only, whereas Unity also accepts a path with slashes.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
        public void Translate(Vector3 translation) => position += translation;
    }

    public class RectTransform : Transform {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta;
        /// <summary>
        /// This equals sizeDelta whatever the anchors, unlike Unity, where that holds only when the
        /// anchors meet at one point.
        /// </summary>
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };

        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }

    public struct Rect {
        public float width, height;
        public Vector2 size => new Vector2(width, height);
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class WaitForSeconds {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine {
        internal IEnumerator routine;
        internal int frame;
        internal float until;
    }

    public class MonoBehaviour : Behaviour {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] readonly List<Coroutine> _coroutines = new List<Coroutine>();
        [NonSerialized] readonly List<(string method, float due)> _invokes = new List<(string, float)>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine { routine = routine };
            _coroutines.Add(c);
            Resume(c);
            return c;
        }

        public void StopAllCoroutines() => _coroutines.Clear();

        /// <summary>Calls the method by name, private too, once the scaled time has passed.</summary>
        public void Invoke(string methodName, float time) => _invokes.Add((methodName, Time.time + time));

        public void CancelInvoke() => _invokes.Clear();

        void Resume(Coroutine c) {
            if (!c.routine.MoveNext()) {
                _coroutines.Remove(c);
                return;
            }
            c.frame = Time.frameCount;
            // A yielded Coroutine just waits one frame, whereas Unity waits for the nested
            // coroutine to finish.
            c.until = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        internal void RunCoroutines() {
            foreach (Coroutine c in _coroutines.ToList()) {
                if (!destroyed && _coroutines.Contains(c) && c.frame < Time.frameCount && Time.time >= c.until) Resume(c);
            }
        }

        internal void RunInvokes() {
            foreach (var call in _invokes.ToList()) {
                if (!destroyed && Time.time >= call.due && _invokes.Remove(call)) SceneLoop.Call(this, call.method);
            }
        }
    }
}

namespace UnityEngine.SceneManagement {
    /// <summary>
    /// Stand-in only: the scene's objects and the frame loop that the engine runs, for the host
    /// program and the tests.
    /// </summary>
    public static class SceneLoop {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Component> behaviours = new List<Component>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static IReadOnlyList<Transform> Roots => roots;

        /// <summary>
        /// One frame: Awake and Start of scripts added since the last frame, Update, coroutines,
        /// due Invokes, LateUpdate, then the destroys of the frame.
        /// </summary>
        public static void Step() {
            Time.Advance();
            List<Component> all = behaviours.ToList();
            foreach (MonoBehaviour m in all.OfType<MonoBehaviour>().Where(m => !m.awoken && m.gameObject.activeInHierarchy)) {
                m.awoken = true;
                Call(m, "Awake");
            }
            foreach (MonoBehaviour m in all.OfType<MonoBehaviour>().Where(m => m.awoken && !m.started && Runs(m))) {
                m.started = true;
                Call(m, "Start");
            }
            foreach (Component b in all.Where(b => Runs(b) && (b as MonoBehaviour)?.started != false)) Call(b, "Update");
            // Coroutines of an inactive object pause and go on once it is active again, whereas
            // Unity stops them when the object is deactivated.
            foreach (MonoBehaviour m in all.OfType<MonoBehaviour>().Where(m => m.started && m.gameObject.activeInHierarchy)) m.RunCoroutines();
            foreach (MonoBehaviour m in all.OfType<MonoBehaviour>().Where(m => m.started)) m.RunInvokes();
            foreach (MonoBehaviour m in all.OfType<MonoBehaviour>().Where(m => m.started && Runs(m))) Call(m, "LateUpdate");
            foreach (Object o in toDestroy.ToList()) Object.DestroyImmediate(o);
            toDestroy.Clear();
        }

        /// <summary>Empties the scene and sets the clock back to zero.</summary>
        public static void Clear() {
            foreach (Transform root in roots.ToList()) Object.DestroyImmediate(root.gameObject);
            behaviours.Clear();
            toDestroy.Clear();
            Time.Reset();
        }

        static bool Runs(Component b) => !b.destroyed && ((Behaviour)b).enabled && b.gameObject.activeInHierarchy;

        /// <summary>Calls a method with no arguments by name, private too, as the engine does.</summary>
        internal static void Call(Component target, string method) {
            if (target.destroyed) return;
            var key = (target.GetType(), method);
            if (!methods.TryGetValue(key, out MethodInfo m)) {
                for (Type t = key.Item1; t != null && m == null; t = t.BaseType) {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = m;
            }
            try {
                m?.Invoke(target, null);
            } catch (TargetInvocationException e) {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
