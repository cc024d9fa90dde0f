// Stand-in for Unity's engine: objects, components, behaviours, coroutines and the frame loop.
// Only what the game's scripts and the example call. Nothing renders.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
    }

    public class GameObject : Object
    {
        public int layer;
        public Transform transform;
        public bool activeSelf = true;
        List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public void SetActive(bool value)
        {
            // Only sets the flag. Children stay active and no OnEnable or OnDisable runs, unlike
            // Unity.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;
        public Transform parent;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Advance(new Engine.Routine { owner = this, body = routine });
        }

        public void StopAllCoroutines()
        {
            foreach (Engine.Routine routine in Engine.routines.ToArray())
            {
                if (routine.owner == this)
                {
                    routine.stopped = true;
                    Engine.routines.Remove(routine);
                }
            }
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    // The host's side: the example calls NewScene, builds its objects, then Frame once a frame.
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float time;
            public bool stopped;
        }

        internal static List<Component> components = new List<Component>();
        internal static List<Routine> routines = new List<Routine>();
        static int frameCount;

        public static void NewScene()
        {
            components.Clear();
            routines.Clear();
            frameCount = 0;
            Time.time = 0;
            Input.touches = new Touch[0];
        }

        public static void Frame(float deltaTime)
        {
            foreach (Component component in components.ToArray())
            {
                // Awake runs for inactive objects too, unlike Unity, which waits until the object
                // is active.
                if (component is MonoBehaviour behaviour && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
            }
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour && component.gameObject.activeSelf)
                {
                    // Only Awake and Update are called. Start, LateUpdate and FixedUpdate never
                    // run here, unlike Unity.
                    Call(component, "Update");
                }
            }
            foreach (Routine routine in routines.ToArray())
            {
                if (!routine.stopped && frameCount >= routine.frame && Time.time >= routine.time)
                {
                    Advance(routine);
                }
            }
            // Bodies move by velocity alone, with no gravity, drag or collisions, unlike Unity's
            // physics.
            foreach (Rigidbody body in All<Rigidbody>())
            {
                if (!body.isKinematic)
                {
                    body.transform.position += body.velocity * deltaTime;
                }
            }
        }

        internal static void Advance(Routine routine)
        {
            if (routine.body.MoveNext() && !routine.stopped)
            {
                WaitForSeconds wait = routine.body.Current as WaitForSeconds;
                routine.frame = frameCount + 1;
                routine.time = wait == null ? 0 : Time.time + wait.seconds;
                if (!routines.Contains(routine))
                {
                    routines.Add(routine);
                }
            }
            else
            {
                routines.Remove(routine);
            }
        }

        static void Call(Component behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
            {
                info.Invoke(behaviour, null);
            }
        }

        internal static IEnumerable<T> All<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T found && component.gameObject.activeSelf)
                {
                    yield return found;
                }
            }
        }
    }
}
