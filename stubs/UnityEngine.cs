// A plain stand-in for the Unity engine, which no registry serves: only the members that the scripts
// of src/ call, plus the few that a host needs to load them. There is no sound device, renderer or
// scene loading; a host (the example, the tests) builds the objects and sends Awake, Start and Update.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Components that are not destroyed, for FindObjectsOfType.
        /// </summary>
        internal static readonly List<Object> live = new List<Object>();

        public string name;

        private bool destroyed;

        public static implicit operator bool(Object o)
        {
            return o != null && !o.destroyed;
        }

        /// <summary>
        /// Destroys a GameObject at once, with its children: it leaves the live set, then OnDestroy is
        /// called on each of its components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var go = (GameObject)obj;
            go.destroyed = true;
            foreach (var c in go.components)
            {
                c.destroyed = true;
                live.Remove(c);
            }
            go.SendMessage("OnDestroy");
            foreach (var child in go.transform.children.ToList())
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// No scenes are loaded here, so every object already outlives the scene; only accepts the call.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return live.Where(type.IsInstanceOfType).ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return live.OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        /// <summary>
        /// Attaches a new component and, as the engine's serializer does, fills its serialized fields
        /// that are null. Awake is not called: the host sets the fields first, then sends it.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type type = field.FieldType;
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                if (!serialized || field.GetValue(component) != null || typeof(Object).IsAssignableFrom(type))
                {
                    continue;
                }
                if (type.IsArray)
                {
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || type.IsDefined(typeof(SerializableAttribute)) && type.IsClass)
                {
                    field.SetValue(component, Activator.CreateInstance(type));
                }
            }
            components.Add(component);
            live.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the named method, private ones too, on each component that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToList())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                method?.Invoke(component, null);
            }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        /// <summary>
        /// The components of T on this object and on every object below it.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = gameObject.components.OfType<T>().ToList();
            foreach (var child in transform.children)
            {
                found.AddRange(child.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        private Transform parentTransform;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// There is no sound device: Play and PlayOneShot each print one line to standard output.
    /// </summary>
    public class AudioSource : Component
    {
        public float volume = 1f;

        public AudioClip clip;

        public void Play()
        {
            Console.WriteLine(gameObject.name + " plays " + clip?.name + " at volume " + volume);
        }

        public void Stop()
        {
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            Console.WriteLine(gameObject.name + " plays " + oneShot?.name + " at volume " + volumeScale);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue)
        {
            return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>
        /// The upper bound is excluded.
        /// </summary>
        public static int Range(int min, int max)
        {
            return generator.Next(min, max);
        }
    }

    public static class Time
    {
        /// <summary>
        /// The host sets it each frame.
        /// </summary>
        public static float deltaTime;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
