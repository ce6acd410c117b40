// Stand-in for the Unity engine: the player loop. EngineHost is not a Unity name; it does the
// host's part (start play, run frames, clear everything), and the rest of the engine reaches the
// scripts through it: messages by name, Instantiate's cloning, and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class EngineHost
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly SortedDictionary<int, Object> Live = new SortedDictionary<int, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> ExecutionOrders = new Dictionary<Type, int>();
        private static readonly List<(Object target, float dueTime)> PendingDestroys = new List<(Object, float)>();
        private static float fixedTimeAccumulator;
        private static int suspendedWakes;

        public static bool IsPlaying { get; private set; }

        internal static IEnumerable<Object> LiveObjects => Live.Values.ToArray();

        /// <summary>
        /// Wakes everything built before play, in creation order: Awake, then OnEnable.
        /// </summary>
        public static void StartPlay()
        {
            IsPlaying = true;
            foreach (MonoBehaviour behaviour in LiveObjects.OfType<MonoBehaviour>())
            {
                Refresh(behaviour);
            }
        }

        /// <summary>
        /// Runs frames in the engine's order: the fixed steps that the frame's time allows
        /// (FixedUpdate, then physics), Update, LateUpdate, then the frame's destroys.
        /// </summary>
        public static void RunFrames(int count, float frameSeconds = 1f / 60f)
        {
            for (int frame = 0; frame < count; frame++)
            {
                // Time.time moves ahead before the fixed steps and stays there, so FixedUpdate
                // sees the frame's time, where Unity returns Time.fixedTime inside FixedUpdate.
                Time.time += frameSeconds;
                Time.unscaledTime += frameSeconds;
                fixedTimeAccumulator += frameSeconds;
                // Nothing caps a long frame: with nothing left over from earlier frames,
                // frameSeconds 0.1 runs five fixed steps of 0.02 and 1.0 runs fifty, whereas Unity
                // limits the time one frame may add through Time.maximumDeltaTime.
                while (fixedTimeAccumulator >= Time.fixedDeltaTime - 1e-5f)
                {
                    fixedTimeAccumulator -= Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Broadcast("FixedUpdate");
                    Physics2D.Step(Time.fixedDeltaTime);
                }

                Time.deltaTime = frameSeconds;
                Broadcast("Update");
                Broadcast("LateUpdate");
                ProcessDestroys(false);
            }
        }

        /// <summary>
        /// Destroys every object (scripts hear OnDisable and OnDestroy) and resets time, input and
        /// physics, so the next scene starts from nothing.
        /// </summary>
        public static void Clear()
        {
            foreach (GameObject gameObject in LiveObjects.OfType<GameObject>())
            {
                if (gameObject.transform.parent == null)
                {
                    DestroyNow(gameObject);
                }
            }

            ProcessDestroys(true);
            foreach (Object obj in LiveObjects)
            {
                obj.isDestroyed = true;
            }

            Live.Clear();
            IsPlaying = false;
            fixedTimeAccumulator = 0f;
            Time.Reset();
            Physics2D.Reset();
            InputSystem.Pointer.current = new InputSystem.Pointer();
        }

        internal static void Register(Object obj)
        {
            Live[obj.instanceId] = obj;
        }

        internal static void Forget(Object obj)
        {
            obj.isDestroyed = true;
            Live.Remove(obj.instanceId);
        }

        /// <summary>
        /// Brings every script under the object in line with its active and enabled state.
        /// </summary>
        internal static void Wake(GameObject gameObject)
        {
            if (!IsPlaying || suspendedWakes > 0 || gameObject == null)
            {
                return;
            }

            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                Refresh(behaviour);
            }
        }

        internal static void Refresh(MonoBehaviour behaviour)
        {
            if (!IsPlaying || suspendedWakes > 0 || behaviour.isDestroyed)
            {
                return;
            }

            bool active = behaviour.gameObject.activeInHierarchy;
            if (active && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }

            bool shouldLive = behaviour.isActiveAndEnabled;
            if (shouldLive != behaviour.live)
            {
                behaviour.live = shouldLive;
                Send(behaviour, shouldLive ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Send(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            // A handler declared without the parameter that an object message passes is skipped
            // here, while Unity still calls parameterless versions of messages such as
            // OnCollisionEnter.
            if (method == null || method.GetParameters().Length != arguments.Length)
            {
                return;
            }

            try
            {
                // An IEnumerator Start, which Unity runs as a coroutine, is only invoked here: the
                // returned iterator is dropped, so none of its body runs.
                method.Invoke(behaviour, arguments);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogError($"{exception.InnerException?.GetType().Name} in {behaviour.GetType().Name}.{message}: {exception.InnerException}");
            }
        }

        internal static void SendToObject(GameObject gameObject, string message, object argument)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                if (behaviour.awoken && !behaviour.isDestroyed)
                {
                    Send(behaviour, message, argument);
                }
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target != null)
            {
                PendingDestroys.Add((target, Time.time + Mathf.Max(0f, delay)));
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null)
            {
                return;
            }

            if (target is GameObject gameObject)
            {
                Transform[] tree = gameObject.GetComponentsInChildren<Transform>(true);
                MonoBehaviour[] behaviours = gameObject.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    Retire(behaviour);
                }

                gameObject.transform.Detach();
                foreach (Transform node in tree)
                {
                    node.gameObject.components.ForEach(Forget);
                    Forget(node.gameObject);
                }

                return;
            }

            if (target is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    Retire(behaviour);
                }

                component.gameObject.components.Remove(component);
            }

            Forget(target);
        }

        /// <summary>
        /// Copies the original's whole hierarchy without waking it; the caller places and wakes it.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject sourceRoot = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
            suspendedWakes++;
            try
            {
                GameObject cloneRoot = CloneTree(sourceRoot, clones);
                cloneRoot.name = sourceRoot.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in clones)
                {
                    if (pair.Key is Component)
                    {
                        CopySerializedFields(pair.Key, pair.Value, clones);
                    }
                }

                if (parent != null)
                {
                    cloneRoot.transform.SetParent(parent, false);
                }

                if (worldPositionStays)
                {
                    cloneRoot.transform.SetPositionAndRotation(sourceRoot.transform.position, sourceRoot.transform.rotation);
                }
            }
            finally
            {
                suspendedWakes--;
            }

            return (T)clones[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> clones)
        {
            GameObject clone = source.transform is RectTransform
                ? new GameObject(source.name, typeof(RectTransform))
                : new GameObject(source.name);
            clone.activeSelfFlag = source.activeSelfFlag;
            clones[source] = clone;
            clones[source.transform] = clone.transform;
            foreach (Component component in source.components.Skip(1))
            {
                clones[component] = clone.AttachComponent((Component)Activator.CreateInstance(component.GetType(), true));
            }

            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, clones).transform.SetParent(clone.transform, false);
            }

            return clone;
        }

        private static void CopySerializedFields(object source, object target, Dictionary<Object, Object> clones)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(InstanceMembers))
                {
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        && IsSerializable(field.FieldType))
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), clones));
                    }
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }

            // Arrays and lists nest freely here, so an array of arrays or a List of arrays is
            // copied by Instantiate, whereas Unity does not serialize nested containers and does
            // not carry such a field into its clone.
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0]);
            }

            return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Namespace?.StartsWith("System", StringComparison.Ordinal) != true;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> clones)
        {
            switch (value)
            {
                // A null field of a [Serializable] class type stays null in the clone, while
                // Unity's serializer fills such a field with a new default instance.
                case null:
                    return null;
                case Object obj:
                    return clones.TryGetValue(obj, out Object clone) ? clone : obj;
                case string:
                case Enum:
                    return value;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), clones), i);
                    }

                    return arrayCopy;
                case IList list:
                    IList listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, clones));
                    }

                    return listCopy;
            }

            Type type = value.GetType();
            if (type.IsPrimitive)
            {
                return value;
            }

            object copy = type.IsValueType
                ? value
                : type.GetConstructor(InstanceMembers & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
            CopySerializedFields(value, copy, clones);
            return copy;
        }

        private static void Retire(MonoBehaviour behaviour)
        {
            if (behaviour.live)
            {
                behaviour.live = false;
                Send(behaviour, "OnDisable");
            }

            if (behaviour.awoken)
            {
                Send(behaviour, "OnDestroy");
            }
        }

        private static void ProcessDestroys(bool all)
        {
            while (true)
            {
                int index = PendingDestroys.FindIndex(entry => all || entry.dueTime <= Time.time + 1e-5f);
                if (index < 0)
                {
                    return;
                }

                Object target = PendingDestroys[index].target;
                PendingDestroys.RemoveAt(index);
                DestroyNow(target);
            }
        }

        /// <summary>
        /// Start comes first for every enabled script that has not started yet; then the message
        /// reaches the enabled scripts in [DefaultExecutionOrder] order, then creation order.
        /// </summary>
        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in LiveObjects.OfType<MonoBehaviour>())
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            MonoBehaviour[] receivers = LiveObjects.OfType<MonoBehaviour>()
                .Where(behaviour => behaviour.live && behaviour.started && FindMessage(behaviour.GetType(), message) != null)
                .OrderBy(behaviour => ExecutionOrder(behaviour.GetType()))
                .ToArray();
            foreach (MonoBehaviour behaviour in receivers)
            {
                if (behaviour.live)
                {
                    Send(behaviour, message);
                }
            }
        }

        private static int ExecutionOrder(Type type)
        {
            if (!ExecutionOrders.TryGetValue(type, out int order))
            {
                order = ExecutionOrders[type] = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            }

            return order;
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (Messages.TryGetValue((type, message), out MethodInfo cached))
            {
                return cached;
            }

            MethodInfo found = null;
            for (Type current = type; current != null && found == null && current != typeof(MonoBehaviour); current = current.BaseType)
            {
                found = current.GetMethods(InstanceMembers).FirstOrDefault(method => method.Name == message);
            }

            Messages[(type, message)] = found;
            return found;
        }
    }
}
