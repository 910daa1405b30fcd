using System.Collections.Generic;

namespace DSAUtility
{
    public static class ListExtensions
    {
        /// <summary>
        /// Joins the items into one comma-separated string for messages.
        /// </summary>
        public static string FlattenList<T>(this IEnumerable<T> list)
        {
            return string.Join(", ", list);
        }
    }
}
