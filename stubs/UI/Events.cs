// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // The listeners stand for those a scene wires in the inspector: Instantiate copies them, and a listener
        // on an Object inside the copied hierarchy is bound to that Object's copy, as Unity does.
        [Serializable]
        class Call
        {
            public Object target;
            public Delegate method;
        }

        List<Call> m_Calls = new List<Call>();

        List<Call> Calls()
        {
            foreach (Call c in m_Calls)
                if (!ReferenceEquals(c.target, null) && !ReferenceEquals(c.method.Target, c.target))
                    c.method = Delegate.CreateDelegate(c.method.GetType(), c.target, c.method.Method);
            return m_Calls;
        }

        protected void AddCall(Delegate call)
        {
            m_Calls.Add(new Call { target = call.Target as Object, method = call });
        }

        // A copy, so listeners may add or remove listeners while the event runs, as in Unity.
        protected List<Delegate> PrepareInvoke()
        {
            return Calls().ConvertAll(c => c.method);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }

        public void Invoke()
        {
            foreach (Delegate call in PrepareInvoke())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in PrepareInvoke())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
