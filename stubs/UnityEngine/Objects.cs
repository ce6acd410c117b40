// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject) with the engine's null semantics for destroyed objects.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public class Object
    {
        private static int nextInstanceId;

        internal readonly int instanceId;
        internal bool isDestroyed;
        private string objectName = string.Empty;

        public Object()
        {
            instanceId = ++nextInstanceId;
            EngineHost.Register(this);
        }

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = EngineHost.Clone(original, null, false);
            Transform root = clone is GameObject gameObject ? gameObject.transform : ((Component)(Object)clone).transform;
            root.SetPositionAndRotation(position, rotation);
            EngineHost.Wake(root.gameObject);
            return clone;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            T clone = EngineHost.Clone(original, parent, instantiateInWorldSpace);
            EngineHost.Wake(clone is GameObject gameObject ? gameObject : ((Component)(Object)clone).gameObject);
            return clone;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineHost.DestroyNow(obj);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (Object candidate in EngineHost.LiveObjects)
            {
                if (candidate is T found && (candidate is not Component component || component.gameObject.activeInHierarchy)
                    && (candidate is not GameObject gameObject || gameObject.activeInHierarchy))
                {
                    return found;
                }
            }

            return null;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = a is null || a.isDestroyed;
            bool bIsNull = b is null || b.isDestroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && isDestroyed);

        public override int GetHashCode() => instanceId;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        [SerializeField] internal bool activeSelfFlag = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform);
            AttachComponent((Component)Activator.CreateInstance(transformType, true));
            foreach (Type type in components)
            {
                if (type != transformType)
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => !isDestroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Each scene here is a bare struct whose IsValid is true unless the object is destroyed,
        /// unlike Unity, where a GameObject's scene carries the scene's handle, name and build
        /// index.
        /// </summary>
        public Scene scene => new Scene(!isDestroyed);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }

            activeSelfFlag = value;
            EngineHost.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds the concrete types that [RequireComponent] names first; a RectTransform replaces
        /// the Transform.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                return transform is RectTransform existing ? existing : transform.ReplaceWithRectTransform();
            }

            foreach (RequireComponent requirement in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!requirement.requiredType.IsAbstract && GetComponent(requirement.requiredType) == null)
                {
                    AddComponent(requirement.requiredType);
                }
            }

            Component component = AttachComponent((Component)Activator.CreateInstance(type, true));
            if (component is MonoBehaviour behaviour)
            {
                EngineHost.Refresh(behaviour);
            }

            return component;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }

            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            Collect(found, false, true);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (includeInactive || current.gameObject.activeInHierarchy)
                {
                    T found = current.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return default;
        }

        internal Component AttachComponent(Component component)
        {
            component.owner = this;
            components.Add(component);
            return component;
        }

        private void Collect<T>(List<T> found, bool includeInactive, bool selfOnly)
        {
            if (!selfOnly && !includeInactive && !activeInHierarchy)
            {
                return;
            }

            foreach (Component component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }

            if (selfOnly)
            {
                return;
            }

            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive, false);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }

                enabledFlag = value;
                if (this is MonoBehaviour behaviour)
                {
                    EngineHost.Refresh(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !isDestroyed && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool live;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable message is sent to the new instance here, unlike Unity, which
            // calls both when CreateInstance builds a ScriptableObject.
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = typeof(T).Name;
            return instance;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene
    {
        private readonly bool valid;

        internal Scene(bool valid)
        {
            this.valid = valid;
        }

        public bool IsValid() => valid;
    }
}
