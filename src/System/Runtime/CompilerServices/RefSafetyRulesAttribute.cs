/*
 * A module-level attribute that stores one integer version given to its constructor.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute(int version) : Attribute
    {
        public readonly int Version = version;
    }
}
