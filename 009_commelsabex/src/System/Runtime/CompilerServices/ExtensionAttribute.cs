/*
 * Supplies the attribute the compiler needs to mark extension methods.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false, Inherited=false)]
    public class ExtensionAttribute : Attribute { };
}
