/*
 * Wraps a reflected public method with a kind taken from its name prefix: plain method, property
 * getter or setter, or event adder or remover. GetMethodInfos builds the name-sorted list for a
 * type. The GetMethod overloads search such lists by name and parameter types, preferring exact
 * matches over assignable ones and closing generic methods over the requested types. Equality and
 * hashing delegate to the underlying MethodInfo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace WelmeRen.ApplicationArchitecture {
    public class MethodInfos {
        private MethodInfo method;
        private MethodType type;
        /// <summary>
        /// -1 marks the count as not yet computed; ParameterCount fills it on first read.
        /// </summary>
        private int parameterCount = -1;

        private MethodInfos(MethodInfo mi, MethodType type) {
            if(mi == null)
                throw new ArgumentNullException("mi");

            this.method = mi;
            this.type = type;
        }

        public MethodInfo MethodInfo {
            get {
                return this.method;
            }
        }

        public MethodType MethodType {
            get {
                return this.type;
            }
        }

        public string Name {
            get {
                return this.method.Name;
            }
        }
        
        public int ParameterCount {
            get {
                if(this.parameterCount == -1)
                    this.parameterCount = this.method.GetParameters().Length;

                return this.parameterCount;
            }
        }
        

        public bool IsConnectable(EventInfos ev) {
            /* Returns true if the method can be called by the event. The method
             * can be called, when it has not parameters (this means, the value
             * given by the event can be ignored) or the method can consume the
             * given event class or a base class of the value class. */
            return this.ParameterCount == 0 || ev.IsCompatible(this, false);
        }

        /// <summary>
        /// Strips the four-character get_ or set_ prefix to find the property on the reflected
        /// type. Returns true only if its CategoryAttribute, looked up with inheritance, reads
        /// Appearance.
        /// </summary>
        public bool hasAppearanceAttribute() {
            if(this.Name.StartsWith("set_") || this.Name.StartsWith("get_")) {
                PropertyInfo pi = this.MethodInfo.ReflectedType.GetProperty(this.Name.Substring(4));
                if(pi != null) {
                    System.ComponentModel.CategoryAttribute ca =
                            Attribute.GetCustomAttribute(pi,typeof(System.ComponentModel.CategoryAttribute),
                            true) as System.ComponentModel.CategoryAttribute;
                    if(ca != null && ca.Category == "Appearance")
                        return true;
                }
            }
            return false;
        }

        public override bool Equals(object obj) {
            if(obj is MethodInfos d)
                return this.method.Equals(d.method);
            return false;
        }

        public override int GetHashCode() {
            return this.method.GetHashCode();
        }

        public override string ToString() {
            return this.method.ToString();
        }

        /// <summary>
        /// Returns null instead of throwing ArgumentException when the type arguments do not fit
        /// the generic definition. The kind is carried over to the closed method.
        /// </summary>
        public MethodInfos MakeGenericMethodInfos(Type[] argumentTypes) {
            MethodInfos me;
            try {
                me = new MethodInfos(this.method.MakeGenericMethod(argumentTypes),this.type);
            }
            catch(ArgumentException) {
                return null;
            }
            return me;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Complexity here is unavoidable")]
        public static MethodInfos[] GetMethodInfos(Type type) {
            // Lists public instance methods, inherited ones included. Sorting by name puts
            // overloads side by side, though Array.Sort does not keep their relative order.
            MethodInfo[] m = type.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            Array.Sort(m, new MemberInfoComparer());
            List<MethodInfos> list = new List<MethodInfos>();
            foreach(MethodInfo mi in m) {
                MethodType t = MethodType.Simple;
                // The prefix alone decides the kind, so an ordinary method named get_Value is
                // classed as a getter too.
                if(mi.Name.StartsWith("get_"))
                    t = MethodType.PropertyGetter;
                else if(mi.Name.StartsWith("set_"))
                    t = MethodType.PropertySetter;
                else if(mi.Name.StartsWith("add_"))
                    t = MethodType.EventAdder;
                else if(mi.Name.StartsWith("remove_"))
                    t = MethodType.EventRemover;
                list.Add(new MethodInfos(mi, t));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Collects the parameter types of the given MethodInfo and delegates to the search by name
        /// and types.
        /// </summary>
        public static MethodInfos GetMethod(MethodInfos[] methods, MethodInfo method) {
            ParameterInfo[] pi = method.GetParameters();
            Type[] types = new Type[pi.Length];
            for(int i=0; i<pi.Length; i++)
                types[i] = pi[i].ParameterType;
            return GetMethod(methods, method.Name, types);
        }

        /// <summary>
        /// Scans every method with the requested name and parameter count. An exact type match
        /// returns at once; otherwise the last assignable candidate seen is returned after the
        /// scan, or null if there is none.
        /// </summary>
        public static MethodInfos GetMethod(MethodInfos[] methods, string name,
                 Type[] parameters) {
            MethodInfos found = null;
            foreach(MethodInfos mi in methods) {
                ParameterInfo[] pi = mi.MethodInfo.GetParameters();
                if((mi.Name == name) && (pi.Length == parameters.Length)) {
                    bool exactMatching = true,assignableMatching=true;

                    // A generic candidate is closed over the requested parameter types, used as
                    // type arguments, and returned at once if that succeeds; otherwise it is
                    // skipped.
                    if(mi.MethodInfo.IsGenericMethod) {
                        MethodInfos gm = mi.MakeGenericMethodInfos(parameters);
                        if(gm != null) return gm;
                        continue;
                    }

                    for(int j=0; j<pi.Length && assignableMatching!=false; j++) {
                        if(!pi[j].ParameterType.Equals(parameters[j])) {
                            // no exact call, try assignable
                            exactMatching = false;
                            // A position is compatible if the declared type is assignable from the
                            // supplied one, both are generics sharing a name prefix, the declared
                            // type is Object[], or the supplied type is Object.
                            if(!pi[j].ParameterType.IsAssignableFrom(parameters[j]) &&
                                    !AreAssignableGenerics(pi[j].ParameterType,parameters[j]) &&
                                    pi[j].ParameterType.FullName != "System.Object[]" &&
                                    parameters[j].FullName != "System.Object") {
                                assignableMatching = false;
                                Util.Logger.Info("Nearly found method but not assignable: {0}",name);
                            }
                        }
                    }
                    if(exactMatching) return mi;   // return this method
                    if(assignableMatching)
                        found = mi; // if no perfect match is found, give back this method,
                        // we need further search, there may lurk a better overloaded method.
                }
            }
            return found; // not found == null
        }


        /// <summary>
        /// Compares only the part of t2's full name before the backtick with the start of t1's full
        /// name, ignoring type arguments, so List`1 of int and List`1 of string match. Both names
        /// need a backtick.
        /// </summary>
        public static bool AreAssignableGenerics(Type t1, Type t2) {
            int i1 = t1.FullName.IndexOf('`');
            int i2 = t2.FullName.IndexOf('`');
            if(i1 == -1 || i2 == -1)
                return false;

            if(!t1.FullName.StartsWith(t2.FullName.Substring(0, i2)))
                return false;

            return true;
        }


        /// <summary>
        /// Returns the first method with the name whatever its parameters, so among overloads it
        /// returns the one that sorted first.
        /// </summary>
        public static MethodInfos GetMethod(MethodInfos[] methods, string name) {
            foreach(MethodInfos mi in methods) {
                if(mi.Name == name)
                    return mi;
            }
            return null;
        }
    }
}
