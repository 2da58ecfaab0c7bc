/*
 * Stand-in for the Unity engine's object model (UnityEngine: Object, GameObject, Component,
 * Transform, RectTransform, Behaviour, MonoBehaviour), only the members the launch scene uses.
 * Destroyed objects compare equal to null and test false. MonoBehaviour messages are called as
 * Unity calls them: Awake and OnEnable when the component becomes active, OnDisable and OnDestroy
 * when it goes; Start, Update and LateUpdate come from the frame loop (Player.cs).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        internal bool destroyed;

        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        // Takes effect at the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go && !pendingDestroy.Contains(go)) pendingDestroy.Add(go);
        }

        internal static void DestroyPending()
        {
            GameObject[] due = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (GameObject go in due) go.Teardown();
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;
        // Set on root objects only; a child is in its root's scene.
        internal SceneData sceneData;

        /// <summary>
        /// Creates the object in the active scene with a Transform (a RectTransform when the list
        /// holds one) and the listed components.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            sceneData = SceneManager.GetActiveScene().data;
            sceneData.roots.Add(this);
            foreach (Type type in components)
                if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform { get; }

        public Scene scene => new Scene(Root.sceneData);

        public bool activeInHierarchy => !destroyed && active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        internal GameObject Root => transform.parent is null ? this : transform.parent.gameObject.Root;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Refresh();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            component.Sync();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        // Brings every component below this object in line with its active state.
        internal void Refresh()
        {
            foreach (Component c in components.ToArray()) c.Sync();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Refresh();
        }

        internal void Teardown()
        {
            if (destroyed) return;
            active = false;
            Refresh();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Teardown();
            foreach (Component c in components) c.Teardown();
            destroyed = true;
            if (transform.parent is null) sceneData.roots.Remove(this);
            else transform.parent.children.Remove(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Sync() { }

        internal virtual void Teardown() { destroyed = true; }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Quaternion localRotation { get; set; }

        // There are no world positions in this stand-in, so worldPositionStays changes nothing.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (this.parent is null) gameObject.sceneData.roots.Remove(gameObject);
            else this.parent.children.Remove(this);
            this.parent = parent;
            parent.children.Add(this);
            gameObject.Refresh();
        }

        public void SetAsLastSibling()
        {
            parent.children.Remove(this);
            parent.children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set { isEnabled = value; Sync(); }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private CancellationTokenSource destroySource;
        private bool awoken, live;
        internal bool started;

        public CancellationToken destroyCancellationToken => (destroySource ??= new CancellationTokenSource()).Token;

        internal override void Sync()
        {
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                Send("Awake");
            }
            if (!awoken || live == isActiveAndEnabled) return;
            live = !live;
            Send(live ? "OnEnable" : "OnDisable");
        }

        internal override void Teardown()
        {
            if (awoken) Send("OnDestroy");
            base.Teardown();
            destroySource?.Cancel();
        }

        // Calls the message if the script declares it; an exception is logged, as Unity does.
        internal void Send(string message)
        {
            if (!messages.TryGetValue((GetType(), message), out MethodInfo method))
                messages[(GetType(), message)] = method = GetType().GetMethod(message,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null) return;
            try { method.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
