// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems), which can't be had here. It keeps only the members that the plug-in
// and the example use, and plays the engine's part plainly: a hierarchy of GameObjects, messages
// (Awake, OnEnable, Start, Update, LateUpdate) found by name and sent as Unity sends them, UI
// navigation and selection. Time.Step is the host's frame loop; Unity has no such call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;
        readonly int instanceId = ++lastInstanceId;

        public virtual string name { get; set; }

        public int GetInstanceID() => instanceId;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Turning a GameObject off here only marks its behaviours as not live, and no OnDisable is
        /// ever sent, unlike Unity, which sends OnDisable to each enabled behaviour that goes
        /// inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is Behaviour behaviour)
            {
                Behaviour.all.Add(behaviour);
            }
            Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Sends Awake and OnEnable to the behaviours here and below that have just become active.</summary>
        internal void Wake()
        {
            foreach (var behaviour in components.OfType<Behaviour>().ToList())
            {
                behaviour.Wake();
            }
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.Wake();
            }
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

        public T GetComponentInChildren<T>() => InChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive).ToArray();

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var current = transform; current != null; current = current.parent)
            {
                var found = current.GetComponent<T>();
                if (found != null && (includeInactive || current.gameObject.activeInHierarchy))
                {
                    return found;
                }
            }
            return default;
        }

        IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                yield break;
            }
            foreach (var found in gameObject.components.OfType<T>())
            {
                yield return found;
            }
            foreach (var child in transform.children)
            {
                foreach (var found in child.InChildren<T>(includeInactive))
                {
                    yield return found;
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                gameObject.Wake();
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parent != null ? parent.children.IndexOf(this) : 0;

        /// <summary>
        /// Matches only a direct child's exact name in this stub, while Unity's Find also follows a
        /// slash-separated path down the hierarchy.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(child => child.name == childName);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        internal static readonly List<Behaviour> all = new List<Behaviour>();
        bool awoken;
        bool live;
        bool started;

        /// <summary>
        /// Setting enabled only stores the flag in this stub, while Unity sends OnEnable or
        /// OnDisable when it changes on an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;

        internal void Wake()
        {
            if (!gameObject.activeInHierarchy)
            {
                live = false;
                return;
            }
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabled && !live)
            {
                live = true;
                Send("OnEnable");
            }
        }

        internal static void RunFrame()
        {
            foreach (var behaviour in all.ToList().Where(b => b.isActiveAndEnabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var message in new[] { "Update", "LateUpdate" })
            {
                foreach (var behaviour in all.ToList().Where(b => b.isActiveAndEnabled))
                {
                    behaviour.Send(message);
                }
            }
        }

        /// <summary>Calls the message by name, private ones of base classes included, as Unity does.</summary>
        void Send(string message)
        {
            for (var type = GetType(); type != typeof(Behaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Time
    {
        public static int frameCount { get; private set; }

        /// <summary>The host's frame: Start once, then Update and LateUpdate on every live behaviour.</summary>
        public static void Step()
        {
            Behaviour.RunFrame();
            frameCount++;
            Input.inputString = "";
        }
    }

    public static class Input
    {
        /// <summary>The characters typed this frame; the host sets it before a Step.</summary>
        public static string inputString { get; set; } = "";
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub, while Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);

        public static int CeilToInt(float value) => (int)System.Math.Ceiling(value);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction listener) => listeners.Add(listener);

        public void Invoke()
        {
            foreach (var listener in listeners.ToList())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// In this stub nothing goes to the previous selection, and choosing the same object again
        /// calls OnSelect again; Unity sends OnDeselect first and returns early on a repeat
        /// selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
            selected?.GetComponent<Selectable>()?.OnSelect();
        }

        void OnEnable() => current = this;
    }
}

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public bool interactable = true;

        /// <summary>
        /// Reads only the field in this stub, while Unity also returns false under a CanvasGroup
        /// that blocks interaction.
        /// </summary>
        public bool IsInteractable() => interactable;

        public virtual void OnSelect()
        {
        }

        public virtual Selectable FindSelectableOnUp() => FindSelectable(-1, navigation.selectOnUp);

        public virtual Selectable FindSelectableOnDown() => FindSelectable(1, navigation.selectOnDown);

        /// <summary>Explicit gives its link, None nothing, other vertical modes the nearest usable sibling that way.</summary>
        Selectable FindSelectable(int step, Selectable explicitTarget)
        {
            if (navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            var parent = transform.parent;
            if ((navigation.mode & Navigation.Mode.Vertical) == 0 || parent == null)
            {
                return null;
            }
            for (var i = transform.GetSiblingIndex() + step; i >= 0 && i < parent.childCount; i += step)
            {
                var sibling = parent.GetChild(i).GetComponent<Selectable>();
                if (sibling != null && sibling.isActiveAndEnabled && sibling.IsInteractable()
                    && sibling.navigation.mode != Navigation.Mode.None)
                {
                    return sibling;
                }
            }
            return null;
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Selectable
    {
    }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class ScrollRect : MonoBehaviour
    {
    }

    /// <summary>
    /// Only holds settings in this stub, while Unity's GridLayoutGroup arranges the children.
    /// </summary>
    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Axis { Horizontal, Vertical }

        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }

        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Axis startAxis;
        public Corner startCorner;
        public Constraint constraint;
        public int constraintCount;
    }
}
