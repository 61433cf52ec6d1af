// Stand-in for the OpenSource.UPnP service: actions run at once in this process, through their
// SpecialCase handler or through the service object's method of the same name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace OpenSource.UPnP
{
    public class UPnPService
    {
        public delegate void UPnPEventSubscribeHandler(UPnPService sender, bool ok);
        public delegate void UPnPServiceInvokeHandler(UPnPService sender, string methodName, UPnPArgument[] args, object returnValue, object tag);
        public delegate void UPnPServiceInvokeErrorHandler(UPnPService sender, string methodName, UPnPArgument[] args, UPnPInvokeException e, object tag);

        public event UPnPEventSubscribeHandler OnSubscribe;

        public readonly string ServiceID;
        public readonly string ServiceURN;
        public UPnPDevice ParentDevice;
        private readonly object instance;
        private readonly List<UPnPAction> actions = new List<UPnPAction>();
        private readonly List<UPnPStateVariable> variables = new List<UPnPStateVariable>();

        public UPnPService(double version, string serviceID, string serviceType, bool isStandard, object instance)
        {
            ServiceID = serviceID;
            ServiceURN = "urn:schemas-upnp-org:service:" + serviceType + ":" + (int)version;
            this.instance = instance;
        }

        /// <summary>Publishes the service object's public method of that name as an action.</summary>
        public void AddMethod(string name)
        {
            MethodInfo method = instance.GetType().GetMethod(name);
            if (method == null)
                throw new ArgumentException("No public method " + name, "name");
            UPnPAction action = new UPnPAction(this);
            action.Name = name;
            foreach (ParameterInfo p in method.GetParameters())
            {
                UPnPArgument arg = NewArgument(action, p.Name, p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType);
                arg.Direction = p.IsOut ? "out" : "in";
            }
            if (method.ReturnType != typeof(void))
            {
                UPnPArgument ret = NewArgument(action, "ReturnValue", method.ReturnType);
                ret.Direction = "out";
                ret.IsReturnValue = true;
            }
            AddMethod(action);
        }

        private static UPnPArgument NewArgument(UPnPAction action, string name, Type type)
        {
            UPnPArgument arg = new UPnPArgument(name, null);
            arg.RelatedStateVar = new UPnPStateVariable("A_ARG_TYPE_" + action.Name + "_" + name, type, false);
            arg.ParentAction = action;
            action.Arguments.Add(arg);
            return arg;
        }

        public void AddMethod(UPnPAction action)
        {
            actions.Add(action);
        }

        public UPnPAction[] GetActions()
        {
            return actions.ToArray();
        }

        public UPnPAction GetAction(string name)
        {
            return actions.Find(a => a.Name == name);
        }

        public void AddStateVariable(UPnPStateVariable variable)
        {
            variables.Add(variable);
        }

        public UPnPStateVariable[] GetStateVariables()
        {
            return variables.ToArray();
        }

        public UPnPStateVariable GetStateVariableObject(string name)
        {
            return variables.Find(v => v.Name == name);
        }

        public object GetStateVariable(string name)
        {
            return GetStateVariableObject(name).Value;
        }

        public void SetStateVariable(string name, object value)
        {
            GetStateVariableObject(name).SetValue(value);
        }

        /// <summary>
        /// Runs the action now. Arguments are matched to the method's parameters by name; the
        /// arguments of out parameters get their values back.
        /// </summary>
        public object InvokeSync(string name, UPnPArgument[] args)
        {
            UPnPAction action = GetAction(name);
            if (action == null)
                throw new UPnPInvokeException("No action " + name, null);
            try
            {
                object result;
                if (action.InvokeSpecialCase(args, out result))
                    return result;
                MethodInfo method = instance.GetType().GetMethod(name);
                ParameterInfo[] parameters = method.GetParameters();
                UPnPArgument[] matched = new UPnPArgument[parameters.Length];
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    matched[i] = Array.Find(args, a => a.Name == parameters[i].Name);
                    values[i] = matched[i] == null ? null : matched[i].DataValue;
                }
                result = method.Invoke(instance, values);
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].IsOut && matched[i] != null)
                        matched[i].DataValue = values[i];
                }
                return result;
            }
            catch (Exception e)
            {
                throw new UPnPInvokeException(name + " failed: " + e.GetBaseException().Message, e);
            }
        }

        public void InvokeAsync(string name, UPnPArgument[] args)
        {
            InvokeAsync(name, args, null, null, null);
        }

        /// <summary>
        /// The action runs on the calling thread before this returns, so onResult or onError has
        /// already been called by then, and no failure escapes to the caller. The library instead
        /// sends the request and calls back later.
        /// </summary>
        public void InvokeAsync(string name, UPnPArgument[] args, object tag, UPnPServiceInvokeHandler onResult, UPnPServiceInvokeErrorHandler onError)
        {
            object result;
            try
            {
                result = InvokeSync(name, args);
            }
            catch (UPnPInvokeException e)
            {
                if (onError != null)
                    onError(this, name, args, e, tag);
                return;
            }
            if (onResult != null)
                onResult(this, name, args, result, tag);
        }

        /// <summary>
        /// The timeout is ignored and success is reported at once, first to the callback and then
        /// to OnSubscribe, with no subscription request sent. The library reports only once the
        /// device has answered.
        /// </summary>
        public void Subscribe(int timeout, UPnPEventSubscribeHandler callback)
        {
            if (callback != null)
                callback(this, true);
            if (OnSubscribe != null)
                OnSubscribe(this, true);
        }
    }
}
