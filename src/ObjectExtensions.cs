/*
 * Copies each public property and field of T from source onto target by reflection; any member
 * whose read or write throws, such as a getter-only property, is skipped.
 */
using System.Reflection;
using System;
public static class ObjectExtensions
{
    public static void CopyAllTo<T>(this T source, T target)
    {
        Type type = typeof(T);

        foreach (var prop in type.GetProperties())
        {
            try
            {
                type.GetProperty(prop.Name).SetValue(target, prop.GetValue(source, null), null);
            }
            catch{}
        }

        foreach (var field in type.GetFields())
        {
            try
            {
                type.GetField(field.Name).SetValue(target, field.GetValue(source));
            }
            catch{}
        }
    }
}
