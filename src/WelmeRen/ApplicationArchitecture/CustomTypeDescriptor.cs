/*
 * Describes one named bean to System.ComponentModel. The properties listed are those of the bean's
 * type, and the single bean instance is returned as the owner of each of them, so reading or
 * setting a listed property acts on that bean.
 */
using System;
using System.ComponentModel;

namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// Type descriptor of one bean: its name as component name, its type's properties, and the bean as their owner.
    /// </summary>
    public class CustomTypeDescriptor : System.ComponentModel.CustomTypeDescriptor
    {
        private Type beanType;
        private object instance;
        private string name;

        public CustomTypeDescriptor(Type beanType, object instance, string name)
        {
            this.beanType = beanType;
            this.instance = instance;
            this.name = name;
        }

        /// <summary>
        /// The same instance is returned whatever descriptor is passed, so every property's
        /// GetValue and SetValue target this bean.
        /// </summary>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this.instance;
        }

        public override string GetComponentName()
        {
            return this.name;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            // Properties are taken from the type, not the instance, so descriptors that the
            // instance itself supplies are not listed.
            return TypeDescriptor.GetProperties(this.beanType);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(this.beanType, attributes);
        }
    }
}
