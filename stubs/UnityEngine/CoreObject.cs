// Stand-in for Unity's object model (UnityEngine.CoreModule): Object with Unity's null, GameObject,
// Component, Behaviour, MonoBehaviour and ScriptableObject. Magic methods (Awake, OnEnable, Start,
// Update, ...) are found by reflection, as Unity does; the frame loop is EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        [NonSerialized] internal int instanceId = ++_nextId;
        [NonSerialized] internal bool destroyed;
        private string _name = "";

        public string name
        {
            get => this is Component c && c.gameObject is GameObject go ? go.name : _name;
            set { if (this is Component c && c.gameObject is GameObject go) go.name = value; else _name = value ?? ""; }
        }


        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyHierarchy(); break;
                // Destroying a Transform here destroys its whole GameObject, unlike Unity, which
                // refuses to destroy a Transform and logs an error.
                case Transform t: t.gameObject.DestroyHierarchy(); break;
                case Component c: c.gameObject.RemoveComponent(c); break;
                // Any other object, such as a ScriptableObject, is only marked destroyed and gets
                // no OnDisable or OnDestroy call in this stub, unlike Unity, which calls both.
                default: obj.destroyed = true; break;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original) => Clone(original, null, true, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Clone(original, parent, true, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original switch { GameObject g => g, Component c => c.gameObject, _ => null };
            if (source == null)
            {
                // The copy is shallow, so arrays, lists and nested class instances stay shared
                // with the original, unlike Unity, which copies serialized values.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = ++_nextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var root = source.CloneShell(map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);

            var rt = root.transform;
            Vector3 worldPos = source.transform.position;
            Quaternion worldRot = source.transform.rotation;
            if (parent != null)
            {
                rt.SetParentRaw(parent);
                if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
                else if (worldStays) { rt.position = worldPos; rt.rotation = worldRot; }
                else { rt.localPosition = source.transform.localPosition; rt.localRotation = source.transform.localRotation; }
            }
            else
            {
                rt.position = position ?? worldPos;
                rt.rotation = rotation ?? worldRot;
            }

            if (parent != null && parent.gameObject.isAsset) root.MarkAsAsset();
            else root.Live();
            return map[original];
        }

        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new();

        private static FieldInfo[] CopiedFields(Type type)
        {
            if (FieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            // Every instance field that is neither NonSerialized nor readonly is copied, including
            // private fields without SerializeField and fields of types Unity cannot serialize,
            // unlike Unity, which copies only serializable public or SerializeField fields.
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsNotSerialized && !f.IsInitOnly));
            return FieldCache[type] = list.ToArray();
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledRaw = b.enabledRaw;
            foreach (var f in CopiedFields(from.GetType())) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                // Instances of serializable classes, dictionaries and other values fall through
                // here and are shared by reference with the original, unlike Unity, which gives
                // the clone its own copies of serializable class fields.
                default: return value;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        /// <summary>
        /// Only live GameObjects and their components are searched, so ScriptableObject instances
        /// are never returned in this stub, unlike Unity.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineLoop.AllLiveGameObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                found.AddRange(go.components.Where(type.IsInstanceOfType));
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool live;
        private bool _activeSelf = true;

        public Transform transform { get; }
        public int layer { get; set; }
        public GameObject gameObject => this;

        public GameObject(string name) : this(name, false)
        {
            Live();
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        private GameObject(string name, bool _)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var before = activeInHierarchy;
            _activeSelf = value;
            OnHierarchyActiveChanged(before);
        }

        internal void OnHierarchyActiveChanged(bool before)
        {
            var now = activeInHierarchy;
            if (before == now || !live) return;
            foreach (var c in components.ToList())
            {
                if (now) c.Wake();
                else if (c is Behaviour b && b.enabledRaw && c.awoken) EngineLoop.Call(c, "OnDisable");
            }
            foreach (var child in transform.Children.ToList()) child.gameObject.OnHierarchyActiveChanged(before);
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // RequireComponent and DisallowMultipleComponent attributes are not honoured in this
            // stub, unlike Unity, which adds required components and rejects duplicates.
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (live && activeInHierarchy) c.Wake();
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (live && c.awoken)
            {
                if (c is Behaviour b && b.enabledRaw && activeInHierarchy) EngineLoop.Call(c, "OnDisable");
                EngineLoop.Call(c, "OnDestroy");
            }
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            foreach (var child in transform.Children.ToList()) child.gameObject.DestroyHierarchy();
            var active = activeInHierarchy;
            foreach (var c in components.ToList())
            {
                if (live && c.awoken)
                {
                    if (active && c is Behaviour b && b.enabledRaw) EngineLoop.Call(c, "OnDisable");
                    EngineLoop.Call(c, "OnDestroy");
                }
                c.destroyed = true;
            }
            transform.SetParentRaw(null);
            destroyed = true;
            EngineLoop.Unregister(this);
        }

        internal GameObject CloneShell(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, false) { layer = layer, _activeSelf = _activeSelf };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in transform.Children)
                child.gameObject.CloneShell(map).transform.SetParentRaw(copy.transform);
            return copy;
        }

        /// <summary>Makes this hierarchy a live scene object and wakes what is active.</summary>
        internal void Live()
        {
            if (live) return;
            live = true;
            isAsset = false;
            EngineLoop.Register(this);
            if (activeInHierarchy) foreach (var c in components.ToList()) c.Wake();
            foreach (var child in transform.Children.ToList()) child.gameObject.Live();
        }

        /// <summary>Turns this hierarchy into an asset (a prefab): no magic methods, not found by Find*.</summary>
        internal void MarkAsAsset()
        {
            isAsset = true;
            live = false;
            EngineLoop.Unregister(this);
            foreach (var child in transform.Children) child.gameObject.MarkAsAsset();
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.Where(c => c is T).Cast<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.Children) Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// Inactive parents are searched too in this stub, unlike Unity's default, which returns
        /// only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found && found != null) return found;
            return default;
        }

    }

    public class Component : Object
    {
        [NonSerialized] private GameObject _gameObject;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        public Transform transform => _gameObject?.transform;

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Call(this, "Awake");
            }
            if (this is Behaviour b && b.enabledRaw && !destroyed && gameObject.activeInHierarchy) EngineLoop.Call(this, "OnEnable");
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledRaw = true;

        public bool enabled
        {
            get => enabledRaw;
            set
            {
                if (enabledRaw == value) return;
                enabledRaw = value;
                if (gameObject == null || !gameObject.live || !awoken || !gameObject.activeInHierarchy) return;
                EngineLoop.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => enabledRaw && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            EngineLoop.StartCoroutine(co);
            return co;
        }

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(c => c.owner == this && c.root == routine);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(c => c == routine);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(c => c.owner == this);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs in this stub, unlike Unity, which calls Awake and OnEnable on
        /// a new ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
