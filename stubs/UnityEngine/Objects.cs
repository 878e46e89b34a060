// Stands in for Unity's engine: objects, game objects, components and transforms, only as far as the app calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// Destroyed at the end of the frame, as Unity does.
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) Host.PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed) obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
            destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Only components are searched, so FindObjectOfType<GameObject>() gives null here,
            // unlike Unity, which can return a game object.
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every game object gets a RectTransform, whereas Unity creates a plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            All.Add(this);
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Renderer renderer => GetComponent<Renderer>();

        /// Activating an object wakes the components that have not woken yet.
        public void SetActive(bool value)
        {
            _active = value;
            if (activeInHierarchy) Host.AwakeTree(this);
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) Host.Awake(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            // Only a Renderer is added, whereas Unity also gives a primitive a mesh filter and a
            // collider.
            primitive.AddComponent<Renderer>();
            return primitive;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (var child in transform.children.ToList()) child.gameObject.OnDestroyed();
            foreach (var component in components) component.OnDestroyed();
            transform.parent = null;
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public Camera camera => GetComponent<Camera>();
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            if (awoken) Host.Invoke(this, "OnDestroy");
        }
    }

    public sealed class Coroutine
    {
    }

    /// Positions are kept as set: the stand-in does no layout and no hierarchy maths.
    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position { get => localPosition; set => localPosition = value; }
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
                if (gameObject.activeInHierarchy) Host.AwakeTree(gameObject);
            }
        }

        public void SetAsLastSibling()
        {
            // A root object is left in place, whereas Unity moves it to the end of the scene's
            // root objects.
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Add(this);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored, so adding a component here never adds the components it requires,
        /// which Unity adds.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }
}
