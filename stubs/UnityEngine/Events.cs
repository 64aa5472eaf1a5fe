// Stand-in for UnityEngine.Events: UnityEvent with listeners added in code and listeners wired as the Inspector would.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call wired in the Inspector: a method on an object of the scene, cloned along with it.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public MethodInfo method;
        public object argument;
        public bool dynamic;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(object dynamicArgument)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (!call.target) continue;
                object[] args = call.method.GetParameters().Length == 0 ? null : new[] { call.dynamic ? dynamicArgument : call.argument };
                try { call.method.Invoke(call.target, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        /// <summary>Wires a call the way the Inspector does; the target must be a scene object or asset.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null, bool dynamic = false)
        {
            MethodInfo m = null;
            for (Type t = target.GetType(); m == null && t != null; t = t.BaseType)
                foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (candidate.Name == methodName && candidate.GetParameters().Length == (argument != null || dynamic ? 1 : 0)) { m = candidate; break; }
            if (m == null) throw new ArgumentException(target.GetType().Name + " has no method " + methodName);
            persistentCalls.Add(new PersistentCall { target = target, method = m, argument = argument, dynamic = dynamic });
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => (calls ??= new List<UnityAction>()).Add(call);
        public void RemoveListener(UnityAction call) => calls?.Remove(call);

        public void Invoke()
        {
            InvokePersistent(null);
            if (calls == null) return;
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => (calls ??= new List<UnityAction<T0>>()).Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls?.Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            if (calls == null) return;
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}
