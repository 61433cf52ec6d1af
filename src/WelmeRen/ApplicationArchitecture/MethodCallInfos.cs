/*
 * Describes a call to a reflected method that may be chained onto the result of another call
 * through callOn, with an optional array of methods whose results serve as its arguments. The
 * constructor checks the argument count against the method's parameters. Equality compares the
 * chain, the method and the arguments. ToString renders the chain as the return type followed by
 * dotted method names.
 */
using System;
using System.Text;
using WelmeRen.Util;

namespace WelmeRen.ApplicationArchitecture
{
    public class MethodCallInfos
    {
        private MethodCallInfos callOn;
        private MethodInfos method;
        private MethodInfos[] parameters;

        public bool isGeneric = false;

        public MethodCallInfos(MethodInfos method,MethodInfos[] parameters)
            : this(null, method, parameters) { }

        public MethodCallInfos(MethodCallInfos callOn,MethodInfos method, MethodInfos[] parameters)
        {
            // A null parameters array skips the check. A count mismatch is tolerated only when the
            // method takes exactly one parameter whose type name is Object[], so a three-element
            // array can feed such a method.
            if(parameters != null)
                if (method.ParameterCount != parameters.Length &&
                   (method.ParameterCount != 1 || method.MethodInfo.GetParameters()[0].ParameterType.Name != "Object[]"))
                    throw new ArgumentException("Wrong parameter count: " + method.ParameterCount +
                        " != " + parameters.Length);

            this.callOn = callOn;
            this.method = method;
            this.parameters = parameters;
        }

        public MethodCallInfos CallOn
        {
            get
            {
                return this.callOn;
            }
        }

        public MethodInfos Method
        {
            get
            {
                return this.method;
            }
        }

        public System.Reflection.MethodInfo MethodInfo
        {
            get
            {
                return this.method.MethodInfo;
            }
        }

        public MethodInfos[] Parameters
        {
            get
            {
                return this.parameters;
            }
        }


        public override bool Equals(object obj)
        {
            MethodCallInfos me = obj as MethodCallInfos;
            if (me != null)
            {
                // Null and empty parameter arrays count as the same argument list. With equal
                // lengths, a null entry in this instance's array matches anything at that index in
                // the other's, so the comparison is not symmetric.
                if (object.Equals(this.callOn, me.callOn) && this.method.Equals(me.method))
                    if ((this.parameters == null && me.parameters == null) ||
                        ((this.parameters == null && me.parameters != null) && me.parameters.Length==0) ||
                        ((this.parameters != null && me.parameters == null) && this.parameters.Length==0))
                            return true;
                    else if(this.parameters != null && me.parameters != null && 
                            this.parameters.Length==me.parameters.Length)
                    {
                        for(int i=0; i<this.parameters.Length; i++)
                            if(this.parameters[i] != null &&  !this.parameters[i].Equals(me.parameters[i]))
                                return false;
                        return true;
                    }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes only the method, which agrees with Equals because equal instances always have
            // equal methods.
            return this.method.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.MethodInfo.ReturnType.Name).Append(' ');
            this.AppendString(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Recurses up the callOn chain first, so the call that is called on comes out leftmost: B
        /// called on A renders as A().B(). Parameters are not rendered.
        /// </summary>
        private void AppendString(StringBuilder parent)
        {
            if (this.callOn != null)
            {
                this.callOn.AppendString(parent);
                parent.Append('.');
            }
            parent.Append(this.MethodInfo.Name).Append("()");
        }

        
    }
}
