// Stand-in for the Unity engine (UnityEngine): only the members the project's scripts call. The host
// (a test or the example) plays the engine's part: it builds GameObjects, sends their messages and
// sets the clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>Creates and attaches the component; no message is sent.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            // Unity runs Awake, and on an active object OnEnable, for a new MonoBehaviour inside
            // AddComponent, then Start before its first Update. This stub leaves all three to the
            // host.
            T component = new T();
            component.name = name;
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        public T[] GetComponents<T>()
        {
            return _components.OfType<T>().ToArray();
        }

        /// <summary>
        /// Calls the parameterless method of that name, at any access level, on each component that
        /// has it. As in the engine, an exception it throws is logged and the other components go on.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in _components.ToArray())
            {
                MethodInfo method = null;
                for (Type type = component.GetType(); method == null && type != null; type = type.BaseType)
                {
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                try
                {
                    // A component without the method is skipped silently. Unity's SendMessage, by
                    // default, logs an error when no component on the object has it.
                    if (method != null)
                        method.Invoke(component, null);
                }
                catch (TargetInvocationException exception)
                {
                    Debug.LogException(exception.InnerException);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static LogCallback s_logCallback;

        /// <summary>True unless the host runs the scripts in edit mode.</summary>
        public static bool isPlaying { get; set; } = true;

        /// <summary>Keeps a single handler: a new one replaces the one before.</summary>
        public static void RegisterLogCallbackThreaded(LogCallback handler)
        {
            s_logCallback = handler;
        }

        internal static void CallLogCallback(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = s_logCallback;
            if (handler != null)
                handler(condition, stackTrace, type);
        }
    }

    /// <summary>Writes each entry to the console, then hands it to the log callback.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        private static void Write(object message, LogType type)
        {
            Write(message == null ? "Null" : message.ToString(), Environment.StackTrace, type);
        }

        private static void Write(string text, string stackTrace, LogType type)
        {
            Console.WriteLine("[" + type + "] " + text);
            Application.CallLogCallback(text, stackTrace, type);
        }
    }

    public static class Time
    {
        /// <summary>Set by the host each frame.</summary>
        public static float timeSinceLevelLoad { get; set; }
    }

    public static class Random
    {
        private static readonly System.Random s_random = new System.Random();

        public static float Range(float min, float max)
        {
            lock (s_random)
            {
                // Unity's float Range includes max. Here NextDouble stays below 1, so the result
                // stays below max except through float rounding.
                return min + (float)s_random.NextDouble() * (max - min);
            }
        }
    }

    public enum NPOTSupport
    {
        None,
        Restricted,
        Full
    }

    /// <summary>The machine's own values where .NET gives them; there is no graphics device here.</summary>
    public static class SystemInfo
    {
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsPixelFillrate { get { return 0; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// Unity gives the processor's model name here; this stub gives the architecture, such as
        /// X64.
        /// </summary>
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int supportedRenderTargetCount { get { return 0; } }
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsRenderTextures { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static int supportsStencil { get { return 0; } }
        public static bool supportsVertexPrograms { get { return false; } }
        /// <summary>
        /// Unity reports physical RAM in megabytes. This stub reports, in megabytes, the memory the
        /// .NET garbage collector may use, which a container limit can lower.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f); } }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return string.Format("({0:F1}, {1:F1})", x, y);
        }
    }
}
