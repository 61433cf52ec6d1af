/*
 * Defines an exception type that adds no members of its own and passes its arguments straight to
 * the matching base Exception constructors.
 */
using System;

namespace WelmeRen.ApplicationArchitecture
{
    public class NotABeanClassException : Exception
    {
        #region Constructors

        public NotABeanClassException() : base()
        {
            
        }

        public NotABeanClassException(string message) : base(message)
        {
            
        }

        /// <summary>
        /// Keeps the given exception as InnerException, so a lower-level failure can be wrapped
        /// without losing it.
        /// </summary>
        public NotABeanClassException(string message, Exception inner) : base(message, inner)
        {
            
        }

        #endregion
    }
}
