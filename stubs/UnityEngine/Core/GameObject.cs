// Stand-in for the Unity engine (UnityEngine): GameObject (the render part adds CreatePrimitive in its own partial file).
// Instantiate copies a hierarchy: new components of the same types (field initializers run), the fields Unity
// serializes (public or [SerializeField], not delegates) copied, references into the copied hierarchy remapped,
// then Awake on the active copies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keepOnLoad;

        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }


        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddRaw(typeof(Transform));
            EngineHost.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        internal bool IsLive { get { return activeInHierarchy && !destroyed; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            ActivityChanged();
        }

        internal void ActivityChanged()
        {
            Wake();
            MonoBehaviour.PruneCoroutines();
        }

        // Awake for every not yet awoken behaviour in this live hierarchy, in order.
        internal void Wake()
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.awoken && IsLive)
                {
                    b.awoken = true;
                    b.Call("Awake");
                }
            }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Wake();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            Component c = AddRaw(componentType);
            c.OnAttach();
            Wake();
            return c;
        }

        // Attaches a new component; Unity's serializer gives null serialized lists and strings empty values.
        internal Component AddRaw(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            foreach (FieldInfo f in SerializedFields(type))
            {
                if (f.GetValue(c) != null) continue;
                Type ft = f.FieldType;
                if (ft == typeof(string)) f.SetValue(c, "");
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
            }
            if (c is MonoBehaviour b) EngineHost.behaviours.Add(b);
            return c;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        // Depth first, this object first; active objects only.
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject g, List<T> found)
        {
            if (!g.activeInHierarchy) return;
            found.AddRange(g.components.OfType<T>());
            foreach (Transform child in g.transform.children) Collect(child.gameObject, found);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        // Calls the method (private too) on every behaviour of this object that has it; not sent to inactive objects.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!IsLive) return;
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
                received |= b.Call(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // By name, or by path "a/b"; active scene objects only.
        public static GameObject Find(string name)
        {
            // A path with a leading slash, such as "/Monster/Arm", is never found here: walking up
            // reaches the root's null parent while the empty first part is still unmatched, so i
            // stays 0. Unity finds such a path when its first part is a root object.
            string[] parts = name.Split('/');
            foreach (GameObject g in EngineHost.objects)
            {
                if (!g.IsLive) continue;
                Transform t = g.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.name == parts[i]) { t = t.parent; i--; }
                if (i < 0) return g;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined in the project gives null or a match here, unlike Unity,
            // which throws for an undefined tag.
            return EngineHost.objects.FirstOrDefault(g => g.IsLive && g.tag == tag);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (transform.parent != null) transform.parent.children.Remove(transform);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components.ToArray()) c.DestroyNow();
            destroyed = true;
            EngineHost.objects.Remove(this);
            MonoBehaviour.PruneCoroutines();
        }

        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();

        // The instance fields Unity serializes, whole class hierarchy below Component.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serialized.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
            return serialized[type] = list.ToArray();
        }

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = Copy(original, null, map);
            root.name = original.name + "(Clone)";
            root.transform.localPosition = original.transform.position;
            root.transform.localRotation = original.transform.rotation;
            // Lists, arrays and other values that are not Objects are assigned by reference, so
            // the clone shares them with the original and Object references inside them are not
            // remapped. Unity instead copies serialized lists, arrays and serializable classes
            // into new instances.
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    foreach (FieldInfo f in SerializedFields(from.GetType()))
                        f.SetValue(pair.Value, Remap(f.GetValue(from), map));
            root.active = original.active;
            root.Wake();
            return root;
        }

        // Builds the copy with its root inactive, so nothing wakes before the fields are copied.
        static GameObject Copy(GameObject o, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(o.name) { tag = o.tag, layer = o.layer, active = parent != null && o.active };
            map[o] = g;
            map[o.transform] = g.transform;
            if (parent != null) g.transform.SetParent(parent, false);
            g.transform.localPosition = o.transform.localPosition;
            g.transform.localRotation = o.transform.localRotation;
            g.transform.localScale = o.transform.localScale;
            foreach (Component c in o.components)
                if (!(c is Transform)) map[c] = g.AddRaw(c.GetType());
            foreach (Transform child in o.transform.children) Copy(child.gameObject, g.transform, map);
            return g;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            return value is Object o && map.TryGetValue(o, out Object copy) ? copy : value;
        }
    }
}
