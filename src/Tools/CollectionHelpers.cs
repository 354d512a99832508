namespace RtmsApp.Tools
{
    using System;
    using System.Collections.Generic;

    public static class CollectionHelpers
    {
        /// <summary>
        /// Adds items made by create, or removes items from the end, until the list holds count
        /// items. The items that stay are left as they are.
        /// </summary>
        public static void ResizeList<T>(this IList<T> list, int count, Func<T> create)
        {
            while (list.Count < count)
                list.Add(create());
            while (list.Count > count)
                list.RemoveAt(list.Count - 1);
        }
    }
}
