// Stand-in for the host application's COM helpers. There is no COM on this OS: GetActiveObject
// finds no running program, as on a machine where it is not running.
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        public static object GetActiveObject(string progId) =>
            throw new COMException($"No running object for {progId}", MK_E_UNAVAILABLE);
    }

    /// <summary>Reads an object's properties by reflection through a dynamic wrapper.</summary>
    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic GetDynamicWrapper(this object target) => new ReflectionDynamicWrapper(target);

        private class ReflectionDynamicWrapper(object target) : DynamicObject
        {
            public override bool TryGetMember(GetMemberBinder binder, out object? result)
            {
                result = target.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, target, null);
                return true;
            }
        }
    }
}
