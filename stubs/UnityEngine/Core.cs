// Stand-in for the Unity engine: time, logging, attributes, resources, events, the camera and the
// rendering components. Rendering keeps its values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Scripts cannot set this, unlike Unity, whose Time.fixedDeltaTime has a public setter.
        /// </summary>
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }

        internal static void Reset()
        {
            deltaTime = 0f;
            fixedDeltaTime = 0.02f;
            time = 0f;
            unscaledTime = 0f;
        }
    }

    public static class Application
    {
        public static bool isPlaying => EngineHost.IsPlaying;
    }

    public static class Debug
    {
        /// <summary>
        /// The message only goes to the console and the context object is ignored, where Unity
        /// links the log entry to that object.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The min and max are dropped here, while Unity's attribute keeps them in public fields,
        /// as its Header, Min and ContextMenu attributes keep their arguments.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            requiredType = requiredComponent;
        }

        public Type requiredType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> BuiltinResources = new Dictionary<string, Object>();

        /// <summary>
        /// This project ships no Resources folder, so no asset is found by path.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!BuiltinResources.TryGetValue(path, out Object resource) || resource == null)
            {
                resource = BuiltinResources[path] = (T)Activator.CreateInstance(typeof(T), true);
                resource.name = path;
            }

            return (T)resource;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => EngineHost.LiveObjects.OfType<T>().ToArray();
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>
    /// An orthographic camera looking along +z onto a fixed 1920x1080 screen.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// Tags are not checked: the first active and enabled camera is returned, where Unity
        /// returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Resources.FindObjectsOfTypeAll<Camera>().FirstOrDefault(camera => camera.isActiveAndEnabled);

        public int pixelWidth => 1920;
        public int pixelHeight => 1080;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            return new Vector3(offset.x / (2f * HalfWidth) + 0.5f, offset.y / (2f * orthographicSize) + 0.5f, offset.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            Vector3 origin = transform.position;
            return new Vector3(
                origin.x + (viewport.x - 0.5f) * 2f * HalfWidth,
                origin.y + (viewport.y - 0.5f) * 2f * orthographicSize,
                origin.z + viewport.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            return ViewportToWorldPoint(new Vector3(screen.x / pixelWidth, screen.y / pixelHeight, screen.z));
        }

        private float HalfWidth => orthographicSize * pixelWidth / pixelHeight;
    }
}

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>
        /// Only listeners added in code are called, while Unity also calls the persistent listeners
        /// set up in the inspector.
        /// </summary>
        public void Invoke()
        {
            foreach (Action listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
