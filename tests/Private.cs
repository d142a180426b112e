using System.Reflection;

namespace VLCRemote.Tests
{
    /// <summary>
    /// Reaches the private fields and handlers that the forms wire up themselves, where no public
    /// path exists.
    /// </summary>
    static class Private
    {
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Flags).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, Flags).Invoke(target, args);
        }
    }
}
