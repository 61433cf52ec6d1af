// Stand-in for OpenSource.Utilities.WeakEvent: an event whose handlers' targets are held weakly.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace OpenSource.Utilities
{
    public class WeakEvent
    {
        private class Handler
        {
            public WeakReference Target;
            public MethodInfo Method;
        }

        private readonly List<Handler> handlers = new List<Handler>();

        public void Register(Delegate d)
        {
            foreach (Delegate h in d.GetInvocationList())
                handlers.Add(new Handler { Target = h.Target == null ? null : new WeakReference(h.Target), Method = h.Method });
        }

        public void UnRegister(Delegate d)
        {
            foreach (Delegate h in d.GetInvocationList())
                handlers.RemoveAll(x => x.Method == h.Method && (x.Target == null ? h.Target == null : x.Target.Target == h.Target));
        }

        /// <summary>Calls the handlers whose target is still alive, and forgets the others.</summary>
        public void Fire(params object[] args)
        {
            foreach (Handler h in handlers.ToArray())
            {
                object target = h.Target == null ? null : h.Target.Target;
                if (h.Target != null && target == null)
                    handlers.Remove(h);
                else
                    h.Method.Invoke(target, args);
            }
        }
    }
}
