/*
 * Walks the base-class chain of t, starting at its direct base. t itself and interfaces never
 * count as a match.
 */
using System;

namespace WPF.Common
{
    public static class TypeExtensions
    {
        public static bool InheritsFrom(this Type t, Type baseType)
        {
            Type type = t.BaseType;
            while (type != null)
            {
                if (type.Equals(baseType))
                {
                    return true;
                }

                type = type.BaseType;
            }

            return false;
        }
    }
}
