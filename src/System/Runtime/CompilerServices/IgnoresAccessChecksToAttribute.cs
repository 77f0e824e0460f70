namespace System.Runtime.CompilerServices
{
    // Lets the code reach non-public members of the named assembly.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute(string assemblyName) : Attribute
    {
    }
}
