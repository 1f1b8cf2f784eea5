/*
 * Extension methods that read a property or call a method on any object by name through
 * reflection, non-public members included.
 */
using System.Reflection;

namespace ProgramUpdateTool.Utils
{
    public static class ReflectionService
    {
        /// <summary>
        /// Matches both public and non-public instance members.
        /// </summary>
        public static readonly BindingFlags BindingFlags =
            BindingFlags.CreateInstance | BindingFlags.Instance |
            BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.FlattenHierarchy;

        public static object ReflectGetProperty(this object target, string propertyName)
        {
            var propertyInfo = target.GetType().GetProperty(propertyName, BindingFlags);

            return propertyInfo.GetValue(target, null);
        }

        public static object ReflectInvokeMethod(
            this object target,
            string methodName,
            System.Type[] argTypes,
            object[] parameters)
        {
            // The argTypes array picks an overload by its exact parameter types, so the parameters
            // passed to Invoke must line up with it.
            var methodInfo = target.GetType().GetMethod(
                methodName,
                BindingFlags,
                null,
                argTypes,
                null);

            return methodInfo.Invoke(target, parameters);
        }
    }
}
