namespace com.melsabex.util.classfile
{
    using DotNetClassSchemaPolicy = com.melsabex.util.classfile.dotnet.DotNetClassSchemaPolicy;

    /// <summary>
    /// Quick and dirty static instance accessor for the native class schema policy.
    /// </summary>
    public class NativeClassSchemaPolicy
    {
        public static IClassSchemaPolicy getNativeClassSchemaPolicy()
        {
            // Every caller gets whatever instance the .NET policy returns.
            return DotNetClassSchemaPolicy.getDotNetClassSchemaPolicy();
        }
    }
}
