// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns.
// A destroyed object compares equal to null; Destroy takes effect at the end of the frame, DestroyImmediate at once.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b) || IsNull(a) && IsNull(b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return base.Equals(other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Copy of a non-GameObject object for Instantiate; render types override it where a deep copy is needed.
        internal virtual Object InstantiateCopy() { return (Object)MemberwiseClone(); }

        // Destroys at once: sends OnDestroy where due and unlinks the object from the engine.
        internal virtual void DestroyNow() { destroyed = true; }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.Clone(go);
            Object copy = original.InstantiateCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !EngineHost.toDestroy.Contains(obj)) EngineHost.toDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        // Components of the given type on active scene objects.
        public static Object[] FindObjectsOfType(Type type)
        {
            return EngineHost.objects.Where(g => g.IsLive).SelectMany(g => g.components)
                .Where(type.IsInstanceOfType).ToArray<Object>();
        }
    }
}
