/*
 * Reads type arguments from generic types, such as the element type of a list.
 */
using System;
using System.Reflection;

namespace ZALBEREN.Infrastructure.Common.Factory
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Returns the first type argument, for example int for List&lt;int&gt;. A non-generic type
        /// yields an empty array, so the indexing throws.
        /// </summary>
        public static Type GetGenericArgumentType(Type genericType)
        {
            Type[] args = genericType.GetGenericArguments();

            return args[0];
        }

    }
}
