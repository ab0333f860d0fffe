// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        // A destroyed object, like a null reference, is false and equals null.
        public static implicit operator bool(Object exists) => !ReferenceEquals(exists, null) && !exists.destroyed;
        public static bool operator ==(Object x, Object y) => x ? ReferenceEquals(x, y) : !y;
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        internal Object Copy() => (Object)MemberwiseClone();

        public static Object Instantiate(Object original)
        {
            Component component = original as Component;
            GameObject gameObject = component != null ? component.gameObject : original as GameObject;
            if (gameObject == null)
            {
                // This is a shallow memberwise copy, so any array or list field is shared with the
                // original. Unity's Instantiate copies serialized fields by value.
                Object copy = original.Copy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = gameObject.Clone(null);
            clone.name = gameObject.name + "(Clone)";
            EngineLoop.HierarchyChanged(clone);
            return component != null ? clone.components[gameObject.components.IndexOf(component)] : (Object)clone;
        }

        // Acts at once, where Unity waits for the end of the frame.
        public static void Destroy(Object obj)
        {
            // Destroying a Transform is silently ignored here. Unity logs an error instead.
            if (!obj || obj is Transform)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                gameObject.DestroyTree();
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                DestroyComponent(component);
            }
            obj.destroyed = true;
            EngineLoop.StopDeadCoroutines();
        }

        internal static void DestroyComponent(Component component)
        {
            // Only OnDestroy is sent. Unity sends OnDisable before it for an enabled behaviour.
            if (component is MonoBehaviour behaviour && behaviour.awoken)
            {
                EngineLoop.Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return EngineLoop.objects.ToArray().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components).OfType<T>().FirstOrDefault(c => c);
        }

        // Scene loads here unload nothing, so there is nothing to mark.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf != value)
            {
                _activeSelf = value;
                // Only Awake is sent and dead coroutines are stopped. Unlike Unity, no OnEnable or
                // OnDisable is sent.
                EngineLoop.HierarchyChanged(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (RequireComponent require in t.GetCustomAttributes(typeof(RequireComponent), false))
                {
                    // Only the first required type is honoured here. Unity's attribute can name up
                    // to three.
                    if (!components.Any(c => require.m_Type0.IsInstanceOfType(c)))
                    {
                        AddComponent(require.m_Type0);
                    }
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                EngineLoop.Awake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // This object's components, then its children's depth first; inactive ones only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(includeInactive).OfType<T>().ToArray();

        private IEnumerable<Component> InChildren(bool includeInactive) => includeInactive || activeInHierarchy
            ? components.Concat(transform.children.SelectMany(child => child.gameObject.InChildren(includeInactive)))
            : Enumerable.Empty<Component>();

        // A copy of this object, its components and its children; its components are not yet awake.
        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { _activeSelf = _activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParent(parent);
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                // A memberwise copy, so a field pointing at another component or object in the
                // same tree still points at the original. Unity remaps such references to the
                // clone.
                Component clone = (Component)component.Copy();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                }
                copy.components.Add(clone);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(copy.transform);
            }
            return copy;
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component component in components)
            {
                DestroyComponent(component);
            }
            destroyed = true;
            transform.SetParent(null);
            EngineLoop.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain flag. Changing it sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public bool useGUILayout { get; set; } = true;
        public static void print(object message) => Debug.Log(message);

        // Runs the routine to its first yield at once; EngineLoop.RunFrame resumes it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Transform parent
        {
            get => _parent;
            set
            {
                SetParent(value);
                EngineLoop.HierarchyChanged(gameObject);
            }
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        // Moves this transform to another parent's child list, without lifecycle messages.
        internal void SetParent(Transform value)
        {
            _parent?.children.Remove(this);
            _parent = value;
            value?.children.Add(this);
        }
    }
}
