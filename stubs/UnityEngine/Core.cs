// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform and RectTransform (a tree; world = parent position + parent rotation * (parent scale * local)), Instantiate as a
// deep clone, deferred Destroy, SendMessage by reflection, and the wiring of serialized reference fields with
// blank placeholder objects, since no scene is loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, (position, rotation)); }

        static Object Clone(Object original, Transform parent, (Vector3, Quaternion)? placement)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.instanceId = ++nextId;
                CopyFields(original, copy, typeof(Object), new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = GameObject.CloneTree(source, map);
            EngineLoop.roots.Add(root);
            root.name = source.name + "(Clone)";
            // A clone of an inactive prefab placeholder is switched on here, whereas Unity's
            // Instantiate gives the clone the original's activeSelf, so an inactive original
            // yields an inactive clone.
            if (source.isPrefab) root.activeSelfField = true;
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, pair.Value, typeof(Component), map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (placement.HasValue) { root.transform.position = placement.Value.Item1; root.transform.rotation = placement.Value.Item2; }
            root.Activate();
            return original is Component oc ? (Object)map[oc] : root;
        }

        static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();
        static void CopyFields(object from, object to, Type stopAt, Dictionary<object, object> map)
        {
            Type t = from.GetType();
            if (!copyFields.TryGetValue(t, out var fields))
            {
                var list = new List<FieldInfo>();
                for (Type k = t; k != null && k != stopAt && k != typeof(object); k = k.BaseType)
                    if (k != typeof(MonoBehaviour) && k != typeof(Behaviour))
                        list.AddRange(k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                copyFields[t] = fields = list.ToArray();
            }
            foreach (var f in fields) f.SetValue(to, CloneValue(f.GetValue(from), map));
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
        }

        // Serialized data is copied deeply; references into the cloned hierarchy point at the clones.
        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            // Each UnityEvent in a clone starts empty, so listeners set up in the original,
            // persistent ones included, are not carried over; Unity's Instantiate copies an
            // event's persistent listeners.
            if (v is Events.UnityEventBase ev) return Activator.CreateInstance(ev.GetType());
            if (map.TryGetValue(v, out var done)) return done;
            Type t = v.GetType();
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (var e in (IList)v) copy.Add(CloneValue(e, map));
                return copy;
            }
            if (!t.IsValueType && t.IsSerializable && !(t.Namespace ?? "").StartsWith("System") && !t.IsGenericType)
            {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, typeof(object), map);
                return copy;
            }
            return v;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) EngineLoop.delayedDestroys.Add((obj, Time.time + t));
            else if (!EngineLoop.pendingDestroys.Contains(obj)) EngineLoop.pendingDestroys.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree(true);
            else if (obj is Transform tr) Debug.LogError("Can't destroy Transform component of '" + tr.gameObject.name + "'.");
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) mb.Teardown(c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // ---- Find ----
        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineLoop.AllObjects(false))
            {
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c)) found.Add(c);
            }
            var arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool isPrefab;
        RectTransform rectTransform;
        /// <summary>
        /// Any string is taken as a tag here, whereas Unity throws when a tag that is not defined
        /// in the project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            Init(name);
            EngineLoop.roots.Add(this);
        }
        GameObject(string name, bool detached) { Init(name); }
        void Init(string name)
        {
            this.name = name;
            // Every GameObject here carries a RectTransform as its transform, whereas in Unity a
            // new GameObject gets a plain Transform.
            rectTransform = new RectTransform();
            rectTransform.gameObjectField = this;
            components.Add(rectTransform);
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, true);
            copy.tag = source.tag; copy.activeSelfField = source.activeSelfField;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.rectTransform.CopyFrom(source.rectTransform);
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObjectField = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.rectTransform.children)
            {
                var cchild = CloneTree(child.gameObject, map);
                cchild.rectTransform.parentField = copy.rectTransform;
                copy.rectTransform.children.Add(cchild.rectTransform);
            }
            return copy;
        }

        public Transform transform { get { return rectTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = rectTransform; t != null; t = t.parentField)
                    if (!t.gameObject.activeSelfField || t.gameObject.destroyed) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfField) return;
            bool parentActive = rectTransform.parentField == null || rectTransform.parentField.gameObject.activeInHierarchy;
            if (value) { activeSelfField = true; if (parentActive) Activate(); }
            else { if (parentActive) Deactivate(); activeSelfField = false; }
        }

        // Runs Awake (first time) and OnEnable over this active subtree.
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) mb.Activate();
            foreach (var child in rectTransform.children.ToArray())
                if (child.gameObject.activeSelfField) child.gameObject.Activate();
        }
        internal void Deactivate()
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) mb.Deactivate();
            foreach (var child in rectTransform.children.ToArray())
                if (child.gameObject.activeSelfField) child.gameObject.Deactivate();
        }

        internal void DestroyTree(bool detach)
        {
            if (destroyed) return;
            bool active = activeInHierarchy;
            foreach (var child in rectTransform.children.ToArray()) child.gameObject.DestroyTree(false);
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) mb.Teardown(active);
            foreach (var c in components) c.destroyed = true;
            if (detach)
            {
                if (rectTransform.parentField != null) rectTransform.parentField.children.Remove(rectTransform);
                rectTransform.parentField = null;
            }
            EngineLoop.roots.Remove(this);
            destroyed = true;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return rectTransform;
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObjectField = this;
            components.Add(c);
            Wiring.Wire(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

        IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in rectTransform.children.ToArray())
                if (includeInactive || child.gameObject.activeSelfField)
                    foreach (var g in child.gameObject.Subtree(includeInactive)) yield return g;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var g in Subtree(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Subtree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) received |= mb.Receive(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (var g in EngineLoop.AllObjects(false)) if (g.name == name) return g;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectField;
        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField.transform; } }
        internal override string GetName() { return gameObjectField != null ? gameObjectField.name : base.GetName(); }
        internal override void SetName(string value) { if (gameObjectField != null) gameObjectField.name = value; else base.SetName(value); }

        public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObjectField.GetComponentInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                if (!(this is MonoBehaviour mb) || !mb.awoken || !gameObjectField.activeInHierarchy) return;
                if (value) mb.Activate(); else mb.Deactivate(false);
            }
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionField;
        Quaternion localRotationField = Quaternion.identity;
        Vector3 localScaleField = new Vector3(1f, 1f, 1f);

        internal void CopyFrom(Transform t)
        {
            localPositionField = t.localPositionField; localRotationField = t.localRotationField; localScaleField = t.localScaleField;
            if (this is RectTransform r && t is RectTransform s) r.CopyRect(s);
        }

        public Transform parent { get { return parentField; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            Vector3 world = position, scale = lossyScale; Quaternion worldRotation = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentField != null) parentField.children.Remove(this); else EngineLoop.roots.Remove(gameObject);
            parentField = p;
            if (p != null) p.children.Add(this); else EngineLoop.roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = world;
                rotation = worldRotation;
                Vector3 ps = p != null ? p.lossyScale : new Vector3(1f, 1f, 1f);
                localScaleField = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) gameObject.Activate();
            else if (wasActive && !nowActive) gameObject.Deactivate();
        }
        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 localPosition { get { return localPositionField; } set { localPositionField = value; } }
        public Vector3 localScale { get { return localScaleField; } set { localScaleField = value; } }
        public Quaternion localRotation { get { return localRotationField; } set { localRotationField = value; } }
        /// <summary>
        /// lossyScale is internal here, whereas Unity's Transform exposes it publicly.
        /// </summary>
        internal Vector3 lossyScale { get { return parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField); } }
        public Vector3 position
        {
            get { return parentField == null ? localPositionField : parentField.TransformPoint(localPositionField); }
            set { localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentField == null ? localRotationField : parentField.rotation * localRotationField; }
            set { localRotationField = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }
        public Vector3 localEulerAngles { get { return localRotationField.eulerAngles; } set { localRotationField = Quaternion.Euler(value); } }

        internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
        }

        public void Translate(Vector3 translation) { position = position + rotation * translation; }
        public void Rotate(Vector3 axis, float angle) { localRotationField = localRotationField * Quaternion.AngleAxis(angle, axis); }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        internal void CopyRect(RectTransform s) { pivot = s.pivot; sizeDelta = s.sizeDelta; }

        // The anchors are taken to sit at the parent's pivot: anchoredPosition is the local position.
        public Vector2 anchoredPosition
        {
            get { Vector3 l = localPosition; return new Vector2(l.x, l.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
        public Vector2 offsetMin
        {
            get { Vector2 a = anchoredPosition; return new Vector2(a.x - sizeDelta.x * pivot.x, a.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 o = offsetMin, a = anchoredPosition;
                float dx = value.x - o.x, dy = value.y - o.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(a.x + dx * (1f - pivot.x), a.y + dy * (1f - pivot.y));
            }
        }
        // Corners in world space: bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<InvokeTimer> invokes = new List<InvokeTimer>();

        internal void Activate()
        {
            if (!awoken) { awoken = true; Call("Awake"); }
            if (enabledField && !destroyed && !onEnableCalled && gameObjectField.activeInHierarchy) { onEnableCalled = true; Call("OnEnable"); }
        }
        internal void Deactivate(bool objectInactive = true)
        {
            if (objectInactive) StopAllCoroutines();
            if (onEnableCalled) { onEnableCalled = false; Call("OnDisable"); }
        }
        internal void Teardown(bool active)
        {
            if (active) Deactivate();
            StopAllCoroutines();
            invokes.Clear();
            if (awoken) Call("OnDestroy");
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (Type k = t; k != null && m == null && k != typeof(MonoBehaviour); k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(t, name)] = m;
        }

        // Calls a message method; exceptions are logged as the engine does.
        internal object Call(string name, object arg = null)
        {
            var m = FindMethod(GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); return null; }
            catch (ArgumentException) { Debug.LogError("Failed to call function " + name + " of class " + GetType().Name + ": wrong parameter"); return null; }
        }
        internal bool Receive(string name, object arg)
        {
            var m = FindMethod(GetType(), name);
            if (m == null) return false;
            object result = Call(name, arg);
            if (result is IEnumerator routine) StartCoroutine(routine);
            return true;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObjectField.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); coroutines.Clear(); }

        public void Invoke(string methodName, float time) { invokes.Add(new InvokeTimer { method = methodName, due = Time.time + time }); }
    }

    internal sealed class InvokeTimer { public string method; public float due; }

    // Fills the serialized reference fields that a scene would have wired with blank placeholder objects.
    static class Wiring
    {
        const int MaxDepth = 4;
        static readonly List<Type> chain = new List<Type>();

        internal static void Wire(Component c)
        {
            if (!(c is MonoBehaviour) || chain.Count >= MaxDepth) return;
            chain.Add(c.GetType());
            try
            {
                for (Type k = c.GetType(); k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsNotSerialized || f.IsInitOnly) continue;
                        if (f.IsDefined(typeof(HideInInspector), true)) continue;
                        Type t = f.FieldType;
                        if (!(t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract))) continue;
                        if (f.GetValue(c) is Object existing && existing) continue;
                        if (chain.Contains(t)) continue;
                        // Unity leaves an unassigned reference field null. Here each such field
                        // gets a new GameObject named after the field, made a child of the
                        // component's object, with the field's component type added to it. Wiring
                        // stops four components deep and skips a field whose type is already being
                        // wired further up the chain.
                        var go = new GameObject(f.Name);
                        bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                        // A field whose name contains "prefab" gets an inactive placeholder, so
                        // its components do not wake until Instantiate makes an active clone;
                        // Unity has no such rule.
                        if (prefab) { go.activeSelfField = false; go.isPrefab = true; }
                        go.transform.SetParent(c.transform, false);
                        object value = go;
                        if (t == typeof(Transform) || t == typeof(RectTransform)) value = go.transform;
                        else if (t != typeof(GameObject)) value = go.AddComponent(t);
                        f.SetValue(c, value);
                    }
            }
            finally { chain.RemoveAt(chain.Count - 1); }
        }
    }
}
