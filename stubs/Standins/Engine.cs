// Stand-in for the Unity engine (UnityEngine): one scene of objects, coroutines run frame by frame on
// game time, and audio that keeps its position on that clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave
    }

    public enum AudioType
    {
        MPEG
    }

    public class Object
    {
        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        // The stand-in's one scene is never unloaded.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // Nothing to free: the runtime collects the object once nothing refers to it.
        public static void Destroy(Object obj)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
        }

        public bool activeInHierarchy { get; private set; } = true;

        public void SetActive(bool value) => activeInHierarchy = value;

        // Calls the component's Awake, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        // No parent objects here: the component's own object is searched.
        public T GetComponentInParent<T>() => gameObject.components.OfType<T>().FirstOrDefault();
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine) => new Coroutine(routine);

        public void StopCoroutine(Coroutine routine) => routine.Stop();
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public sealed class WaitWhile
    {
        internal readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public sealed class Coroutine
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waitingFor;
        private bool done;

        // Runs at once up to the first yield, as the engine does.
        internal Coroutine(IEnumerator routine)
        {
            routines.Push(routine);
            running.Add(this);
            Step();
        }

        internal void Stop()
        {
            done = true;
            running.Remove(this);
        }

        // Runs to the next yield; a yielded IEnumerator runs nested.
        private void Step()
        {
            while (!done)
            {
                if (!routines.Peek().MoveNext())
                {
                    routines.Pop();
                    if (routines.Count == 0)
                        Stop();
                    continue;
                }
                waitingFor = routines.Peek().Current;
                if (waitingFor is IEnumerator nested)
                    routines.Push(nested);
                else
                    return;
            }
        }

        private bool Ready()
        {
            switch (waitingFor)
            {
                case Coroutine other: return other.done;
                case AsyncOperation operation: return operation.isDone;
                case WaitWhile wait: return !wait.predicate();
                default: return true;
            }
        }

        // Stand-in only: one frame passes; coroutines whose wait is over resume.
        public static void RunFrame(float deltaTime)
        {
            Time.time += deltaTime;
            foreach (var coroutine in running.ToArray())
            {
                if (!coroutine.done && coroutine.Ready())
                    coroutine.Step();
            }
        }
    }

    // The stand-in's game clock, which only RunFrame moves.
    internal static class Time
    {
        internal static float time;
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Component
    {
        private float startedAt;
        private float offset;
        private bool started;
        private bool paused;

        public AudioClip clip { get; set; }

        public float time => started ? Math.Min(offset + Time.time - startedAt, clip.length) : offset;

        // Turns false by itself once the position reaches the clip's end.
        public bool isPlaying => started && time < clip.length;

        public void Play()
        {
            offset = 0f;
            startedAt = Time.time;
            started = clip != null;
            paused = false;
        }

        public void Pause()
        {
            offset = time;
            started = false;
            paused = true;
        }

        // Resumes only a paused source.
        public void UnPause()
        {
            if (!paused)
                return;
            startedAt = Time.time;
            started = true;
            paused = false;
        }

        public void Stop()
        {
            offset = 0f;
            started = false;
            paused = false;
        }
    }
}
