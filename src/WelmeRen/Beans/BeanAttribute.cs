/*
 * Class-level attribute that marks a type as a bean and gives it a category label. The
 * parameterless form uses Basic, and the static fields hold the predefined label strings.
 */
using System;

namespace WelmeRen.Beans
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class BeanAttribute : Attribute
    {
        public static readonly string CATEGORY_SIMPLE = "Basic";
        public static readonly string CATEGORY_WCTRL = "Windows Control";
        public static readonly string CATEGORY_WSDL = "Web Service Proxy";
        public static readonly string CATEGORY_PROBE = "UPnP Probes";

        private string category;

        public BeanAttribute()
        {
            category = CATEGORY_SIMPLE;
        }

        /// <summary>
        /// Any string is accepted, including null, and it is not checked against the predefined
        /// categories.
        /// </summary>
        public BeanAttribute(string category)
        {
            this.category = category;
        }


        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }
    }
}
