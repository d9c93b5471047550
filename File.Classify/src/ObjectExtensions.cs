/*
 * Runs the given action on a reference value only when non-null.
 */
using System;

public static class ObjectExtensions
{
    public static void let<T>(this T obj, Action<T> action) where T : class {
        if (obj != null)
            action(obj);
    }
}
