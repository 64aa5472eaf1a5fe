// Stand-in for the Unity player loop: script messages, the frame, coroutines, invokes, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What Unity does around the scripts. The host builds a scene between BeginLoad and EndLoad, then
    /// calls Frame once per frame; prefab assets made with NewAsset never get messages.
    /// </summary>
    public static class Engine
    {
        internal static readonly HashSet<GameObject> objects = new HashSet<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> fixedUpdaters = new List<MonoBehaviour>(), updaters = new List<MonoBehaviour>(),
            lateUpdaters = new List<MonoBehaviour>(), guiUsers = new List<MonoBehaviour>(), pendingStarts = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<GameObject> loadOrder = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool loading, inEndOfFrame;
        static int suspended;

        /// <summary>Exceptions thrown by scripts, as Unity's console would show them.</summary>
        public static readonly List<string> Errors = new List<string>();

        public static GameObject NewAsset(string name) => new GameObject(name, true, null);

        public static void BeginLoad() => loading = true;

        /// <summary>Awake and OnEnable for every object of the loaded scene, in the order they were made.</summary>
        public static void EndLoad()
        {
            loading = false;
            foreach (GameObject go in loadOrder)
                if (!go.destroyed && !go.IsAsset && go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray()) Wake(c);
            loadOrder.Clear();
        }

        public static void Frame()
        {
            Input.NextFrame();
            // Time moves by a fixed step each frame, 1/targetFrameRate seconds or 1/30 when that
            // is unset, rather than by the real elapsed time Unity measures.
            Time.Advance(1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30));
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.m_Time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixed = true;
                RunStarts();
                Each(fixedUpdaters, "FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixed = false;
            }
            RunStarts();
            Each(updaters, "Update");
            RunInvokes();
            RunCoroutines(false);
            Animator.UpdateAll(Time.deltaTime);
            Each(lateUpdaters, "LateUpdate");
            inEndOfFrame = true;
            RunCoroutines(true);
            inEndOfFrame = false;
            GUI.labels.Clear();
            // Each script gets exactly one OnGUI call per frame here, while Unity may call OnGUI
            // several times a frame, once per GUI event such as layout and repaint.
            Each(guiUsers, "OnGUI");
            ProcessDestroys();
        }

        public static void Quit()
        {
            // Only OnApplicationQuit is sent; Unity then also tears down the scene and sends
            // OnDisable and OnDestroy, which this doesn't do.
            foreach (GameObject go in new List<GameObject>(objects))
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnApplicationQuit");
        }

        internal static void Register(GameObject go)
        {
            if (go.isAssetRoot) return;
            objects.Add(go);
            if (loading) loadOrder.Add(go);
        }

        /// <summary>A scene object moved under a prefab asset leaves the scene.</summary>
        internal static void MadeAsset(GameObject go)
        {
            objects.Remove(go);
            foreach (Component c in go.components) c.Unbind();
            foreach (Transform t in go.transform.children) MadeAsset(t.gameObject);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.IsAsset) return;
            c.Bind();
            if (loading || suspended > 0 || !c.gameObject.activeInHierarchy) return;
            Wake(c);
        }

        static void Wake(Component c)
        {
            if (c is not Behaviour b || b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour mb)
                {
                    Type t = mb.GetType();
                    if (FindMethod(t, "FixedUpdate", 0) != null) fixedUpdaters.Add(mb);
                    if (FindMethod(t, "Update", 0) != null) updaters.Add(mb);
                    if (FindMethod(t, "LateUpdate", 0) != null) lateUpdaters.Add(mb);
                    if (FindMethod(t, "OnGUI", 0) != null) guiUsers.Add(mb);
                    Call(mb, "Awake");
                }
            }
            if (b.m_Enabled && !b.enabledSent && b.gameObject.activeInHierarchy && !b.destroyed) Enable(b);
        }

        static void Enable(Behaviour b)
        {
            b.enabledSent = true;
            if (b is MonoBehaviour mb)
            {
                Call(mb, "OnEnable");
                if (!mb.started && !pendingStarts.Contains(mb)) pendingStarts.Add(mb);
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.enabledSent) return;
            b.enabledSent = false;
            if (b is MonoBehaviour mb) Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) Enable(b);
            else Disable(b);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (loading || suspended > 0) return;
            foreach (Component c in go.components.ToArray())
            {
                if (active) Wake(c);
                else if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, co => true);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.m_Active && child.m_Parent == go.transform) ActiveChanged(child.gameObject, active);
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && m.GetParameters().Length <= parameters) { found = m; break; }
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static object Call(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, arg == null ? 0 : 1);
            if (m == null) return null;
            try
            {
                return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Physics messages go to every script of the object, enabled or not, as in Unity.</summary>
        internal static void SendMessage(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, message, arg);
        }

        internal static void LogException(Exception e)
        {
            Errors.Add(e.ToString());
            Console.Error.WriteLine(e);
        }

        static void Each(List<MonoBehaviour> list, string message)
        {
            for (int i = 0, n = list.Count; i < n; i++)
            {
                MonoBehaviour mb = list[i];
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Call(mb, message);
            }
        }

        static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                var batch = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, "Start");
                }
            }
        }

        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float time, repeat;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            invokes.Add(new Invocation { owner = owner, method = method, time = Time.m_Time + delay, repeat = repeat });

        static void RunInvokes()
        {
            foreach (Invocation inv in invokes.ToArray())
            {
                for (int guard = 0; inv.time <= Time.m_Time && guard < 100; guard++)
                {
                    if (inv.owner.destroyed || !invokes.Contains(inv)) { invokes.Remove(inv); break; }
                    if (inv.repeat > 0) inv.time += inv.repeat;
                    else invokes.Remove(inv);
                    Call(inv.owner, inv.method);
                    if (inv.repeat <= 0) break;
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner && match(c)) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); c.done = true; return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                c.waitingOn = null;
                c.endOfFrame = false;
                c.resumeAt = Time.m_Time;
                c.resumeFrame = Time.frameCount + 1;
                switch (y)
                {
                    case WaitForSeconds w:
                        c.resumeAt = Time.m_Time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.endOfFrame = true;
                        if (!inEndOfFrame) c.resumeFrame = Time.frameCount;
                        return;
                    case CustomYieldInstruction cy:
                        c.waitingOn = cy;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done) continue;
                        c.waitingOn = other;
                        return;
                    // Anything else, including null and an AsyncOperation, resumes on the next
                    // frame; Unity holds a coroutine that yields an AsyncOperation until the
                    // operation completes.
                    default:
                        return;
                }
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            for (int i = 0, n = coroutines.Count; i < n; i++)
            {
                Coroutine c = coroutines[i];
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.endOfFrame != endOfFrame || Time.frameCount < c.resumeFrame || Time.m_Time < c.resumeAt) continue;
                if (c.waitingOn is Coroutine other && !other.done) continue;
                if (c.waitingOn is CustomYieldInstruction cy && cy.keepWaiting) continue;
                Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            destroyQueue.Add((obj, Time.m_Time + t));
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                if (destroyQueue[i].time > Time.m_Time + 1e-5f) continue;
                Object obj = destroyQueue[i].obj;
                destroyQueue.RemoveAt(i--);
                DestroyNow(obj);
            }
            fixedUpdaters.RemoveAll(b => b.destroyed);
            updaters.RemoveAll(b => b.destroyed);
            lateUpdaters.RemoveAll(b => b.destroyed);
            guiUsers.RemoveAll(b => b.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.IsAsset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
                    Farewell(go);
                    go.transform.m_Parent?.children.Remove(go.transform);
                    go.transform.m_Parent = null;
                    Bury(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b) Farewell(b);
                    c.gameObject.components.Remove(c);
                    c.Unbind();
                    c.destroyed = true;
                    break;
                // Other objects, such as ScriptableObject instances, are only flagged as
                // destroyed; Unity would also send them OnDisable and OnDestroy.
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Farewell(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b) Farewell(b);
            foreach (Transform child in go.transform.children.ToArray()) Farewell(child.gameObject);
        }

        static void Farewell(Behaviour b)
        {
            if (b.destroyed) return;
            Disable(b);
            if (b is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
        }

        static void Bury(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) Bury(child.gameObject);
            foreach (Component c in go.components) { c.Unbind(); c.destroyed = true; }
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>
        /// Instantiate: clones the whole hierarchy with its components; serialized fields are copied and
        /// references into the cloned hierarchy point at the clones. The clone wakes once it is placed.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? place)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            suspended++;
            GameObject clone;
            try
            {
                clone = CloneTree(src, map);
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                clone.name = src.name + "(Clone)";
                Transform t = clone.transform;
                if (parent == null || worldPositionStays)
                {
                    t.m_LocalPosition = src.transform.position;
                    t.m_LocalRotation = src.transform.rotation;
                    t.m_LocalScale = src.transform.lossyScale;
                }
                if (parent != null && worldPositionStays) t.SetParent(parent, true);
                else if (parent != null)
                {
                    t.m_Parent = parent;
                    parent.children.Add(t);
                }
                t.localPosition = t.m_LocalPosition;
                if (place.HasValue) t.SetPositionAndRotation(place.Value.pos, place.Value.rot);
            }
            finally { suspended--; }
            if (clone.IsAsset) MadeAsset(clone);
            else if (clone.activeInHierarchy) ActiveChanged(clone, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, false, src.transform is RectTransform ? new[] { typeof(RectTransform) } : null);
            dst.m_Active = src.m_Active;
            dst.layer = src.layer;
            dst.tag = src.tag;
            map[src] = dst;
            map[src.transform] = dst.transform;
            for (int i = 1; i < src.components.Count; i++)
                map[src.components[i]] = dst.AddComponent(src.components[i].GetType());
            foreach (Transform child in src.transform.children)
            {
                GameObject c = CloneTree(child.gameObject, map);
                c.transform.m_Parent = dst.transform;
                dst.transform.children.Add(c.transform);
            }
            return dst;
        }

        static readonly Dictionary<Type, List<FieldInfo>> serialized = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>Unity's serialized fields: public or [SerializeField] in scripts; all but [NonSerialized] in the engine.</summary>
        static List<FieldInfo> SerializedFields(Type type)
        {
            if (serialized.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool engine = t.Assembly == typeof(Engine).Assembly;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engine && !Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            serialized[type] = list;
            return list;
        }

        static bool Serializable(Type t)
        {
            // Every value type passes this check, while Unity serializes a custom struct only when
            // it is marked [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && t.IsSerializable && t.Assembly != typeof(object).Assembly;
        }

        /// <summary>
        /// As Unity's serializer leaves them: a script's serialized strings, lists, arrays and serializable
        /// classes are never null, object references may be.
        /// </summary>
        internal static void InitializeSerialized(Component c)
        {
            if (c.GetType().Assembly == typeof(Engine).Assembly) return;
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(c, "");
                else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(t));
            }
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) list.Add(CopyValue(e, map));
                    return list;
            }
            Type t = v.GetType();
            if (t.IsValueType || !t.IsSerializable || t.Assembly == typeof(object).Assembly) return v;
            object copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
