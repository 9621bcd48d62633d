// Stand-in for the agent framework's argument checks (Torritix.Client.Framework.Helper.ValidationUtils).
using System;

namespace Torritix.Client.Framework.Helper
{
    public static class ValidationUtils
    {
        public static void ThrowIfArgumentNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void ThrowIfNullOrEmptyString(string value, string name)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(name);
            }
        }

        public static bool IsNotNull(object value)
        {
            return value != null;
        }
    }
}
