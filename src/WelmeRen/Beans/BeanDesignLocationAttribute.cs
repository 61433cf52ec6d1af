/*
 * Field-level attribute holding an X and Y integer pair that is set once in the constructor and is
 * read-only afterwards, giving a bean's design position.
 */
using System;

namespace WelmeRen.Beans
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public sealed class BeanDesignLocationAttribute : Attribute
    {
        private int x, y;

        public BeanDesignLocationAttribute(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get
            {
                return this.x;
            }
        }

        public int Y
        {
            get
            {
                return this.y;
            }
        }

    }
}
