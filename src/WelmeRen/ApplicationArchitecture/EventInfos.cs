using System;
using System.Reflection;

namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// An event of a bean type, and the methods it can call.
    /// </summary>
    public class EventInfos
    {
        private EventInfo eventInfo;

        public EventInfos(EventInfo eventInfo)
        {
            this.eventInfo = eventInfo;
        }

        /// <summary>
        /// True when the method takes as many parameters as the event's handler passes, and each
        /// passed type equals (exact) or can be assigned to (not exact) the parameter type.
        /// </summary>
        public bool IsCompatible(MethodInfos method, bool exact)
        {
            ParameterInfo[] passed = this.eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
            ParameterInfo[] taken = method.MethodInfo.GetParameters();
            if (passed.Length != taken.Length)
                return false;
            for (int i = 0; i < passed.Length; i++)
            {
                Type from = passed[i].ParameterType, to = taken[i].ParameterType;
                if (exact ? from != to : !to.IsAssignableFrom(from))
                    return false;
            }
            return true;
        }
    }
}
