// Stand-in for Unity's UnityEngine.Object, GameObject, Component, MonoBehaviour and Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!ReferenceEquals(obj, null))
            {
                Host.Destroy(obj, t);
            }
        }

        /// <summary>Clones a GameObject with components of the same classes, live in the scene.</summary>
        public static Object Instantiate(Object original)
        {
            // Unlike Unity, which copies serialized fields and children, this stub casts the
            // original to GameObject, so a Component throws InvalidCastException. The clone gets
            // only new components of the same classes, with default field values and no children.
            GameObject source = (GameObject)original;
            GameObject clone = new GameObject(source.name + "(Clone)");
            foreach (Component c in source.m_Components.Where(c => !(c is Transform)))
            {
                clone.AddComponent(c.GetType());
            }
            return clone;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        readonly bool m_InScene;
        bool m_Active = true;

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>inScene false: an asset (a prefab), which no frame runs.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            m_InScene = inScene;
            transform = new Transform();
            transform.gameObject = this;
            m_Components.Add(transform);
            if (inScene)
            {
                Host.s_Objects.Add(this);
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return m_Active; }
        }

        public bool activeInHierarchy
        {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_Active = value;
            OnHierarchyChanged(was);
        }

        /// <summary>Wakes the components of this object and its children when they have become active.</summary>
        internal void OnHierarchyChanged(bool wasActive)
        {
            // Becoming inactive returns here and notifies no component, whereas Unity calls
            // OnDisable on the components of a deactivated object.
            if (wasActive || !activeInHierarchy || !m_InScene)
            {
                return;
            }
            foreach (Component c in m_Components.ToArray())
            {
                Host.Wake(c);
            }
            foreach (Transform child in transform.m_Children.ToArray())
            {
                child.gameObject.OnHierarchyChanged(false);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            Transform t = c as Transform;
            if (t != null)
            {
                // a RectTransform takes the place of the Transform
                t.m_Parent = transform.m_Parent;
                if (t.m_Parent != null)
                {
                    t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(transform)] = t;
                }
                t.m_Children.AddRange(transform.m_Children);
                t.m_Children.ForEach(child => child.m_Parent = t);
                m_Components.Remove(transform);
                transform = t;
            }
            m_Components.Add(c);
            if (m_InScene && activeInHierarchy)
            {
                Host.Wake(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return m_Components.OfType<T>().FirstOrDefault();
        }

        public static GameObject Find(string name)
        {
            return Host.s_Objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour b in m_Components.OfType<MonoBehaviour>().ToArray())
            {
                Host.Call(b, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            // This stub ignores activity on the way up, whereas Unity's GetComponentInParent
            // without arguments skips inactive GameObjects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awake;
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.m_Done = true;
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Transform m_Parent;

        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            bool was = gameObject.activeInHierarchy;
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = newParent;
            if (newParent != null)
            {
                newParent.m_Children.Add(this);
            }
            gameObject.OnHierarchyChanged(was);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Rect rect
        {
            // The rect is always centred on the pivot, with sizeDelta as its size. Unity gives
            // this only when the anchors meet at one point and the pivot is in the middle.
            get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); }
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Renderer : Component
    {
        Material m_Material;

        public Material material
        {
            get { return m_Material ?? (m_Material = new Material()); }
            set { m_Material = value; }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_Offsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 v;
            return m_Offsets.TryGetValue(name, out v) ? v : new Vector2(0, 0);
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            m_Scales[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 v;
            return m_Scales.TryGetValue(name, out v) ? v : new Vector2(1, 1);
        }
    }
}
