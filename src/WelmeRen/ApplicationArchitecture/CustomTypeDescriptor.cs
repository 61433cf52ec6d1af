using System;
using System.ComponentModel;

namespace WelmeRen.ApplicationArchitecture
{
    /// <summary>
    /// Type descriptor of one bean: its name as component name, and its type's properties.
    /// </summary>
    public class CustomTypeDescriptor : System.ComponentModel.CustomTypeDescriptor
    {
        private Type beanType;
        private string name;

        public CustomTypeDescriptor(Type beanType, object instance, string name)
        {
            this.beanType = beanType;
            this.name = name;
        }

        public override string GetComponentName()
        {
            return this.name;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this.beanType);
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(this.beanType, attributes);
        }
    }
}
