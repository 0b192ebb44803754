/*
 * Normalizes text into a key by uppercasing it and removing spaces, newlines, tabs and quotes.
 */
using UnityEngine;

public static class LocUtils
{
    public static string LocConvert(this string s)
    {
        return s.ToUpper().Replace("\n", " ").Replace("\t", " ").Replace("\"", " ").Replace(" ", string.Empty);
    }
}
