/*
 * Serializable snapshot of a MethodCallInfos that keeps each method as its reflection signature
 * string instead of a MethodInfo. CreateMethodCallInfos rebuilds the call by matching those
 * strings against the method lists of two InstanceInfos, walking the callOn chain recursively.
 */
using System;

namespace WelmeRen.ApplicationArchitecture
{
    [Serializable]
    public class MethodCallInfosStorage
    {
        private MethodCallInfosStorage callOn;
        private string method;
        private string[] parameters;

        /// <summary>
        /// Copies the callOn chain recursively. A null Parameters array stays null rather than
        /// becoming empty.
        /// </summary>
        public MethodCallInfosStorage(MethodCallInfos infos)
        {
            if (infos.CallOn != null)
                this.callOn = new MethodCallInfosStorage(infos.CallOn);
            this.method = infos.MethodInfo.ToString();
            if (infos.Parameters != null)
            {
                parameters = new string[infos.Parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                    parameters[i] = infos.Parameters[i].MethodInfo.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the innermost call first. A chained call's method is looked up among the public
        /// instance methods of the previous call's return type, while an unchained call's method
        /// comes from dest. Arguments always come from src.
        /// </summary>
        public MethodCallInfos CreateMethodCallInfos(InstanceInfos src, InstanceInfos dest)
        {
            MethodCallInfos newCallOn = null;
            MethodInfos[] newParams = null;

            if (this.callOn != null)
            {
                newCallOn = this.callOn.CreateMethodCallInfos(src, dest);
                
                MethodInfos newMethod = this.FindMethod(MethodInfos.GetMethodInfos(newCallOn.MethodInfo.ReturnType), this.method);

                if (this.parameters != null)
                {
                    newParams = new MethodInfos[this.parameters.Length];

                    for (int i = 0; i < newParams.Length; i++)
                    {
                        newParams[i] = this.FindMethod(src.BeanInfos.Methods, this.parameters[i]);
                    }
                }
                return new MethodCallInfos(newCallOn, newMethod, newParams);
            }

            MethodInfos destMethod = this.FindMethod(dest.BeanInfos.Methods, this.method);

            if (this.parameters != null)
            {
                newParams = new MethodInfos[this.parameters.Length];

                for (int i = 0; i < newParams.Length; i++)
                {
                    newParams[i] = this.FindMethod(src.BeanInfos.Methods, this.parameters[i]);
                }
            }

            return new MethodCallInfos(null, destMethod, newParams);
        }

        /// <summary>
        /// Matches on the exact MethodInfo.ToString text and returns the first hit. A signature
        /// absent from the list throws TypeLoadException instead of returning null.
        /// </summary>
        private MethodInfos FindMethod(MethodInfos[] methods, string signature)
        {
            foreach (MethodInfos mi in methods)
            {
                if (mi.MethodInfo.ToString() == signature)
                    return mi;
            }
            throw new TypeLoadException("Method " + signature + " not found.");
        }
    }
}
