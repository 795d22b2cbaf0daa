// Stand-in for UnityEngine.GameObject: components, the active state of the hierarchy (Awake/OnEnable/OnDisable
// as Unity calls them), RequireComponent, Find by name or path, and the scene's list of root objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keptOnLoad;
        internal bool awakened;
        Transform tr;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool activate)
        {
            this.name = name;
            all.Add(this);
            tr = new Transform();
            tr.Attach(this);
            components.Add(tr);
            if (activate) awakened = true;
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return activeSelfFlag; } }
        public bool activeInHierarchy
        {
            get { return activeSelfFlag && awakened && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); }
        }
        public bool CompareTag(string t) { return tag == t; }

        internal static IEnumerable<GameObject> AllActive() { return all.Where(g => !g.destroyed && g.activeInHierarchy).ToList(); }
        internal static IEnumerable<GameObject> Roots() { return all.Where(g => !g.destroyed && g.transform.parent == null).ToList(); }

        public void SetActive(bool value)
        {
            if (destroyed || value == activeSelfFlag) return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            bool after = activeInHierarchy;
            if (before != after) Propagate(after);
        }

        // Called when a new tree (Instantiate, scene load) goes live.
        internal void Activate()
        {
            foreach (var g in SelfAndDescendants()) g.awakened = true;
            if (activeInHierarchy) Propagate(true);
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in tr.children.ToList())
                foreach (var g in c.gameObject.SelfAndDescendants()) yield return g;
        }

        internal void Propagate(bool nowActive)
        {
            foreach (var c in components.ToList())
            {
                var b = c as Behaviour;
                if (b == null || c.destroyed) continue;
                if (nowActive) { Frames.Awake(b); if (b.enabledFlag) Frames.Enable(b); }
                else if (b.enabledFlag) Frames.Disable(b);
            }
            foreach (var child in tr.children.ToList())
                if (child.gameObject.activeSelfFlag) child.gameObject.Propagate(nowActive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = AddComponentRaw(type);
            if (activeInHierarchy && c is Behaviour b) { Frames.Awake(b); if (b.enabledFlag) Frames.Enable(b); }
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            if (c is Transform nt)
            {
                if (type.IsInstanceOfType(tr)) return tr;
                nt.TakePlaceOf(tr);
                components[components.IndexOf(tr)] = nt;
                return tr = nt;
            }
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in components) if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) Frames.CallByName(c, method, value);
        }
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in SelfAndDescendants().ToList()) if (g.activeInHierarchy) g.SendMessage(method, value, options);
        }

        // Find by name, or by a path "a/b/c" from a root object; active objects only, as in Unity.
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var r in Roots())
                    if (r.name == parts[0] && r.activeInHierarchy)
                    {
                        var t = r.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return AllActive().FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindWithTag(string tag) { return AllActive().FirstOrDefault(g => g.tag == tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return AllActive().Where(g => g.tag == tag).ToArray(); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in tr.children.ToList()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToList())
            {
                if (c is Behaviour b && wasActive && b.enabledFlag) Frames.Disable(b);
                c.DestroyNow();
            }
            if (tr.parent != null) tr.parent.children.Remove(tr);
            destroyed = true;
            all.Remove(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
