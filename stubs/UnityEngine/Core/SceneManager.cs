// Stand-in for Unity's scene loading. Scenes are engine assets and are not here: the player registers which
// root script each scene holds. LoadScene (carried out at the end of the frame, as Unity does) destroys what is
// not kept with DontDestroyOnLoad (an object kept from under a root becomes a root), adds a main camera and the
// root object with its script (and the scene's other root objects the player names), and fills the scripts'
// serialized references with blank placeholders, as a scene whose art is missing would load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() { return name != null; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly Dictionary<string, Type> scenes = new Dictionary<string, Type>();
        static readonly List<string> buildOrder = new List<string>();
        static Scene active;

        /// The player's registry: the scene name and the type of the script on its root object.
        public static void Register(string sceneName, Type rootScript)
        {
            if (!scenes.ContainsKey(sceneName)) buildOrder.Add(sceneName);
            scenes[sceneName] = rootScript;
        }
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(int buildIndex) { LoadScene(buildOrder[buildIndex]); }
        public static void LoadScene(string sceneName)
        {
            if (!scenes.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            Frames.endOfFrame += () => Load(sceneName);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            LoadScene(sceneName);
            Frames.endOfFrame += () => op.isDone = true;
            return op;
        }

        /// Loads a scene at once (the player's first scene).
        public static GameObject LoadNow(string sceneName)
        {
            foreach (var g in GameObject.Roots()) if (!g.keptOnLoad) { TakeOutKept(g.transform); g.DestroyNow(); }
            active = new Scene { name = sceneName, buildIndex = buildOrder.IndexOf(sceneName) };
            Debug.Log("[scene] " + sceneName);
            Placeholders.slot = 0;
            var cam = new GameObject("Main Camera", false) { tag = "MainCamera" };
            // the game's scenes use a pixel camera: one unit a pixel, the screen's height in view
            ((Camera)cam.AddComponentRaw(typeof(Camera))).orthographicSize = Screen.height / 2f;
            cam.transform.position = new Vector3(0, 0, -10);
            var root = new GameObject(sceneName, false);
            var script = root.AddComponentRaw(scenes[sceneName]);
            Frames.CallByName((MonoBehaviour)script, "Reset", null);
            Placeholders.sceneCamera = cam;
            Placeholders.sceneRoot = root;
            Placeholders.FillScene(script, Placeholders.Depth);
            // the scene's other root objects (ones its root script does not refer to)
            Type[] others;
            var more = new List<GameObject>();
            if (Placeholders.SceneObjects.TryGetValue(sceneName, out others))
                foreach (var t in others)
                {
                    var go = new GameObject(t.Name, false);
                    var c = go.AddComponentRaw(t);
                    if (c is MonoBehaviour m) Frames.CallByName(m, "Reset", null);
                    Placeholders.Fill(c, Placeholders.Depth);
                    more.Add(go);
                }
            Placeholders.sceneCamera = Placeholders.sceneRoot = null;
            cam.Activate();
            root.Activate();
            foreach (var go in more) go.Activate();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            return root;
        }
        static void Load(string sceneName) { LoadNow(sceneName); }

        // Objects kept with DontDestroyOnLoad from under a scene's root become roots (see Object.DontDestroyOnLoad).
        static void TakeOutKept(Transform t)
        {
            foreach (Transform c in t)
                if (c.gameObject.keptOnLoad) c.SetParent(null, true); else TakeOutKept(c);
        }

        internal static void Reset() { active = default(Scene); }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
    }

    /// Blank placeholders for a script's serialized references (see SceneManager).
    public static class Placeholders
    {
        internal static int slot;

        // What the player knows of its scenes beyond their root scripts, each keyed "Type.field" (the type is the
        // referring object's own type or one of its base types):
        /// How many entries a serialized array holds (an array not named here is empty, Unity's default).
        public static readonly Dictionary<string, int> ArraySizes = new Dictionary<string, int>();
        /// References whose component sits on the referring object itself.
        public static readonly HashSet<string> OnOwnObject = new HashSet<string>();
        /// References to an object up the scene: the nearest one above (or the scene's root) carrying that type.
        public static readonly HashSet<string> UpLinks = new HashSet<string>();
        /// References whose component sits on the object of another reference of the same referrer (the field
        /// named, filled before it), e.g. a button's script and its sprite on one object.
        public static readonly Dictionary<string, string> SameObject = new Dictionary<string, string>();
        /// References whose object in the scene is of a type derived from the field's type.
        public static readonly Dictionary<string, Type> FieldTypes = new Dictionary<string, Type>();
        /// GameObject references (e.g. a prefab to pool) and the script their object carries: "Type.field", or
        /// "Type.field.member" for a member of the object that a reference holds (where that reference decides it).
        public static readonly Dictionary<string, Type> ObjectScripts = new Dictionary<string, Type>();
        /// Values set in the scene: "Type.field" on the object itself, "Type.field.member" on the object it refers to.
        public static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// Referenced objects that carry a 2D collider of that size (what a touch reaches through Physics2D).
        public static readonly Dictionary<string, Vector2> Colliders = new Dictionary<string, Vector2>();
        /// Referenced objects that are inactive in the scene: they wake when the game activates them.
        public static readonly HashSet<string> Inactive = new HashSet<string>();
        /// GameObject references in the scene (an array entry: "Type.field[i]") and the script their object carries.
        public static readonly Dictionary<string, Type> SceneObjectScripts = new Dictionary<string, Type>();
        /// Buttons (an array entry: "Type.field[i]") whose onClick the scene wires to a method (no arguments) of the
        /// referring object; the button is drawn by an Image of its placeholder's size, which a tap hits.
        public static readonly Dictionary<string, string> Clicks = new Dictionary<string, string>();
        /// A scene's root objects besides the one with its root script (ones nothing refers to), by their scripts.
        public static readonly Dictionary<string, Type[]> SceneObjects = new Dictionary<string, Type[]>();
        /// Where a referenced object sits in the scene (its local position, its placeholders moving with it), where
        /// the game tells touched things apart by their distance from the touch rather than by their areas.
        public static readonly Dictionary<string, Vector3> Positions = new Dictionary<string, Vector3>();
        /// References to an object the scene holds elsewhere (one object referred to from several fields): its path
        /// from the scene's root object, e.g. "TacticsSet" (linked once the scene is filled; not there: a placeholder).
        public static readonly Dictionary<string, string> ScenePaths = new Dictionary<string, string>();
        /// Referenced objects that carry these scripts as well as the field's own type (filled the same way).
        public static readonly Dictionary<string, Type[]> Scripts = new Dictionary<string, Type[]>();
        /// References to an object elsewhere in the same scene or prefab: its path from the root object of the
        /// referring object's tree ("" the root itself), the component of the field's type on it; set once the whole
        /// tree is filled (not there: left empty).
        public static readonly Dictionary<string, string> Links = new Dictionary<string, string>();
        /// Referenced objects placed in their parent's space instead of a grid cell: the centre is the local position,
        /// the size the local scale (a blank sprite's area is its art's size).
        public static readonly Dictionary<string, Bounds> Areas = new Dictionary<string, Bounds>();
        /// References whose component sits on the scene's main camera (e.g. the script that moves the view).
        public static readonly HashSet<string> OnCamera = new HashSet<string>();
        internal static GameObject sceneCamera, sceneRoot;
        /// How deep references are followed from the scene's root script.
        public static int Depth = 3;

        static List<Action<Transform>> links;

        /// Fills a scene's root script, then links the references that ScenePaths names.
        public static void FillScene(Component root, int depth)
        {
            links = new List<Action<Transform>>();
            try
            {
                Fill(root, depth);
                for (int i = 0; i < links.Count; i++) links[i](root.transform);
            }
            finally { links = null; }
        }

        static bool Find<T>(Dictionary<string, T> d, Type owner, string field, out T v)
        {
            for (var t = owner; t != null && t != typeof(object); t = t.BaseType)
                if (d.TryGetValue(t.Name + "." + field, out v)) return true;
            v = default(T);
            return false;
        }
        static bool Has(HashSet<string> set, Type owner, string field)
        {
            for (var t = owner; t != null && t != typeof(object); t = t.BaseType)
                if (set.Contains(t.Name + "." + field)) return true;
            return false;
        }

        struct PendingLink { public object Target; public System.Reflection.FieldInfo Field; public Component Owner; public string Path; }
        static readonly List<PendingLink> pending = new List<PendingLink>();
        static int filling;

        /// Fills a script's (or a [Serializable] object's) serialized fields; holder: the component whose object
        /// carries what a [Serializable] object refers to.
        public static void Fill(object target, int depth, Component holder = null)
        {
            filling++;
            try { FillFields(target, depth, holder); }
            finally { if (--filling == 0) ResolveLinks(); }
        }

        static void ResolveLinks()
        {
            var list = pending.ToList();
            pending.Clear();
            foreach (var l in list)
            {
                if (!l.Owner) continue;
                // from the root of the owner's tree (the scene's root for what sits on its camera)
                var root = sceneRoot != null && l.Owner.gameObject == sceneCamera ? sceneRoot.transform : l.Owner.transform.root;
                var at = l.Path == "" ? root : root.Find(l.Path);
                if (at == null) continue;
                var t = l.Field.FieldType;
                object v = t == typeof(GameObject) ? at.gameObject : t == typeof(Transform) ? (object)at : at.GetComponent(t);
                if (v != null) l.Field.SetValue(l.Target, v);
            }
        }

        static void FillFields(object target, int depth, Component holder)
        {
            var owner = target as Component ?? holder;
            var ot = target.GetType();
            foreach (var f in Object.InstanceFields(ot))
            {
                if (!Object.IsSerialized(f)) continue;
                var t = f.FieldType;
                var cur = f.GetValue(target);
                object value;
                if (Find(Values, ot, f.Name, out value)) { f.SetValue(target, value); continue; }
                if (typeof(Object).IsAssignableFrom(t))
                {
                    if (cur is Object o && o) continue;
                    if (depth <= 0 || owner == null) continue;
                    string path;
                    if (Find(Links, ot, f.Name, out path)) { pending.Add(new PendingLink { Target = target, Field = f, Owner = owner, Path = path }); continue; }
                    if (links != null && Find(ScenePaths, ot, f.Name, out path) && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                    {
                        var field = f; var d = depth;
                        links.Add(root =>
                        {
                            var at = root.Find(path);
                            Object linked = at == null ? null : t == typeof(GameObject) ? (Object)at.gameObject : at.GetComponent(t);
                            if (linked == null) { linked = Make(t, field.Name, owner.transform, d - 1); Decorate(linked, target, field.Name, d - 1); }
                            field.SetValue(target, linked);
                        });
                        continue;
                    }
                    Type script;
                    Object made;
                    string other;
                    Component sibling = null;
                    if (Find(SameObject, ot, f.Name, out other) && typeof(Component).IsAssignableFrom(t))
                        sibling = Object.InstanceFields(ot).FirstOrDefault(x => x.Name == other)?.GetValue(target) as Component;
                    if (Has(OnCamera, ot, f.Name) && sceneCamera != null && typeof(Component).IsAssignableFrom(t))
                    {
                        var c = sceneCamera.GetComponent(t);
                        if (c == null) { c = sceneCamera.AddComponentRaw(t); Fill(c, depth - 1); }
                        made = c;
                    }
                    else if (sibling)
                    {
                        var c = sibling.GetComponent(t);
                        if (c == null) { c = sibling.gameObject.AddComponentRaw(t); Fill(c, depth - 1); }
                        made = c;
                    }
                    else if (Has(OnOwnObject, ot, f.Name) && typeof(Component).IsAssignableFrom(t))
                    {
                        var c = owner.GetComponent(t) ?? owner.gameObject.AddComponentRaw(t);
                        made = c;
                        if (c != owner) Fill(c, depth - 1);
                    }
                    else if (Has(UpLinks, ot, f.Name) && typeof(Component).IsAssignableFrom(t))
                    {
                        Component c = null;
                        for (var p = owner.transform; p != null && c == null; p = p.parent) c = p.gameObject.GetComponent(t);
                        made = c;
                    }
                    else if (t == typeof(GameObject) && Find(ObjectScripts, ot, f.Name, out script))
                    {
                        made = Prefab(script, f.Name, depth - 1);
                    }
                    else if (t == typeof(GameObject) && Find(SceneObjectScripts, ot, f.Name, out script))
                        made = ((Component)Make(script, f.Name, owner.transform, depth - 1)).gameObject;
                    else
                    {
                        Type derived;
                        made = Make(Find(FieldTypes, ot, f.Name, out derived) ? derived : t, f.Name, owner.transform, depth - 1, ot);
                    }
                    f.SetValue(target, made);
                    Decorate(made, target, f.Name, depth - 1);
                }
                else if (cur != null) continue;
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, MakeArray(t.GetElementType(), f, target, depth));
                else if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType) f.SetValue(target, Activator.CreateInstance(t));
                else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var v = Activator.CreateInstance(t);
                    f.SetValue(target, v);
                    if (depth > 0) FillFields(v, depth - 1, owner);
                }
            }
        }

        // A prefab: a template outside the scene that never wakes; Instantiate copies it. Its placeholders are laid
        // out as a scene's are, around its own origin (a copy's parts sit by the copy, wherever the game puts it).
        // (one an asset refers to, not a scene, stays when scenes change)
        static GameObject Prefab(Type script, string name, int depth)
        {
            var go = new GameObject(name, false) { keptOnLoad = sceneRoot == null };
            var c = go.AddComponentRaw(script);
            if (c is MonoBehaviour m) Frames.CallByName(m, "Reset", null);
            int sceneSlot = slot;
            slot = 0;
            try { Fill(c, depth); }
            finally { slot = sceneSlot; }
            return go;
        }

        // The scene's values and prefabs on the object a reference holds ("Type.field.member"), its collider, whether
        // it is active, its wiring and its position.
        static void Decorate(Object made, object target, string field, int depth = 0)
        {
            if (made == null) return;
            var owner = target.GetType();
            var go = made as GameObject ?? (made as Component)?.gameObject;
            Vector2 size;
            if (go != null && Find(Colliders, owner, field, out size)) ((BoxCollider2D)go.AddComponentRaw(typeof(BoxCollider2D))).size = size;
            if (go != null && Has(Inactive, owner, field)) go.activeSelfFlag = false;
            Type[] scripts;
            if (go != null && Find(Scripts, owner, field, out scripts))
                foreach (var st in scripts)
                {
                    var c = go.AddComponentRaw(st);
                    if (c is MonoBehaviour m) Frames.CallByName(m, "Reset", null);
                    Fill(c, depth);
                }
            string method;
            if (made is UI.Button button && Find(Clicks, owner, field, out method))
            {
                var call = owner.GetMethod(method, Type.EmptyTypes);
                if (call == null) throw new MissingMethodException(owner.Name, method);
                button.onClick.AddListener(() => call.Invoke(target, null));
                if (go.GetComponent<UI.Graphic>() == null) go.AddComponentRaw(typeof(UI.Image));
                ((RectTransform)go.transform).sizeDelta = Vector2.one;
            }
            Vector3 at;
            if (go != null && Find(Positions, owner, field, out at)) go.transform.localPosition = at;
            for (var t = owner; t != null && t != typeof(object); t = t.BaseType)
            {
                var prefix = t.Name + "." + field + ".";
                foreach (var kv in Values)
                {
                    if (!kv.Key.StartsWith(prefix)) continue;
                    var name = kv.Key.Substring(prefix.Length);
                    foreach (var mf in Object.InstanceFields(made.GetType()))
                        if (mf.Name == name) mf.SetValue(made, kv.Value);
                }
                foreach (var kv in ObjectScripts)
                {
                    if (!kv.Key.StartsWith(prefix)) continue;
                    var name = kv.Key.Substring(prefix.Length);
                    foreach (var mf in Object.InstanceFields(made.GetType()))
                        if (mf.Name == name && mf.FieldType == typeof(GameObject))
                        {
                            (mf.GetValue(made) as GameObject)?.DestroyNow();   // the blank one filled before
                            mf.SetValue(made, Prefab(kv.Value, name, depth - 1));
                        }
                }
            }
        }

        static Array MakeArray(Type e, System.Reflection.FieldInfo f, object target, int depth)
        {
            var owner = target as Component;
            int n;
            ArraySizes.TryGetValue(f.DeclaringType.Name + "." + f.Name, out n);
            var a = Array.CreateInstance(e, n);
            for (int i = 0; i < n; i++)
            {
                if (typeof(Object).IsAssignableFrom(e))
                {
                    if (depth <= 0) continue;
                    var entry = f.Name + "[" + i + "]";
                    Type script;
                    Object made;
                    if (owner != null && e == typeof(GameObject) && Find(SceneObjectScripts, target.GetType(), entry, out script))
                        made = ((Component)Make(script, f.Name + i, owner.transform, depth - 1)).gameObject;
                    else if (e == typeof(GameObject) && Find(ObjectScripts, f.DeclaringType, f.Name, out script))
                        made = Prefab(script, f.Name + i, depth - 1);   // an asset's prefabs too
                    else if (owner != null) made = Make(e, f.Name + i, owner.transform, depth - 1, f.DeclaringType, f.Name);
                    else continue;
                    a.SetValue(made, i);
                    Decorate(made, target, entry);
                }
                else if (e.IsClass && e.GetConstructor(Type.EmptyTypes) != null && e != typeof(string))
                {
                    var v = Activator.CreateInstance(e);
                    // what the element refers to sits on an object of its own (named after the field and index)
                    Component elementHolder = null;
                    if (owner != null && depth > 0)
                    {
                        var go = new GameObject(f.Name + i, false);
                        go.transform.SetParentRaw(owner.transform);
                        go.transform.localPosition = Vector3.zero;
                        elementHolder = go.transform;
                    }
                    if (depth > 0) FillFields(v, depth - 1, elementHolder);
                    a.SetValue(v, i);
                }
                else if (e == typeof(string)) a.SetValue("", i);
            }
            return a;
        }

        // owner and field: the reference's "Type.field" (an array's for its entries)
        static Object Make(Type t, string name, Transform parent, int depth, Type owner = null, string field = null)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var go = new GameObject(name, false);
                go.transform.SetParentRaw(parent);
                // a grid of one-unit cells, each placeholder in a cell of its own, so no two overlap
                int i = slot++;
                go.transform.position = new Vector3((i % 8) * 1.5f - 5.25f, 7f - (i / 8) * 1.5f, parent.position.z);
                go.transform.localScale = Vector3.one;
                Bounds area;
                if (owner != null && Find(Areas, owner, field ?? name, out area))
                {
                    go.transform.localPosition = area.center;
                    go.transform.localScale = area.size;
                }
                if (t == typeof(GameObject)) return go;
                if (t == typeof(Transform)) return go.transform;
                if (t.IsAbstract || t == typeof(Component) || t == typeof(MonoBehaviour)) return null;
                var c = go.AddComponentRaw(t);
                if (go.transform is RectTransform rt) rt.sizeDelta = Vector2.one;   // the placeholder's cell
                if (c is MonoBehaviour m) Frames.CallByName(m, "Reset", null);       // as the editor does when it adds a component
                Fill(c, depth);
                return c;
            }
            if (t.IsAbstract || t == typeof(Object)) return null;
            var asset = (Object)Activator.CreateInstance(t, true);
            asset.name = name;
            return asset;
        }
    }
}
