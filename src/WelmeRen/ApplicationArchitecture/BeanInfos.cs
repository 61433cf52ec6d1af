/*
 * Wraps one bean type and derives from it the list of its methods on first use. That list is then
 * kept for later reads.
 */
using System;

namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// What a container knows of a bean type: the type and its public instance methods.
    /// </summary>
    public class BeanInfos
    {
        private Type beanType;
        private MethodInfos[] methods;

        public BeanInfos(Type beanType)
        {
            this.beanType = beanType;
        }

        public Type BeanType
        {
            get
            {
                return this.beanType;
            }
        }

        /// <summary>
        /// This is true for a Windows Forms control or any subclass of one. It is false for a null
        /// type, because IsAssignableFrom returns false for null.
        /// </summary>
        public bool IsWindowsControl
        {
            get
            {
                return typeof(System.Windows.Forms.Control).IsAssignableFrom(this.beanType);
            }
        }

        public MethodInfos[] Methods
        {
            get
            {
                // The methods are computed on the first read only. Every later read returns the
                // same cached array.
                if (this.methods == null)
                    this.methods = MethodInfos.GetMethodInfos(this.beanType);
                return this.methods;
            }
        }
    }
}
