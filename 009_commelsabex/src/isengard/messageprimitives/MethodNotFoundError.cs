/*
 * Defines an ApplicationException whose message names a method and the type in which it was not
 * found.
 */
using System;

namespace com.melsabex.isengard.messageprimitives
{
    public class MethodNotFoundError : ApplicationException 
    {
        private const long serialVersionUID = -8516439018909119147L;

        public MethodNotFoundError(System.Reflection.MethodInfo method, Type clazz) : base("Method " + method + " not found in " + clazz)
        {
        }
    }
}
