/*
 * Static helpers that cut a suffix of given length from a string, return that suffix, or strip the
 * ASCII digits 0 to 9.
 */
using System.Linq;
using UnityEngine;

public class StringUtilities
{   // Get a string from an already completed string
    public static string RemoveSuffixFromString(string s, int suffixLength)
    {
        // suffixLength must be between 0 and s.Length, or Substring throws.
        return s.Substring(0, s.Length - suffixLength);
    }
    public static string GetSuffixSubstring(string s, int suffixLength)
    {
        return s.Substring(s.Length - suffixLength, suffixLength);
    }

    public static string RemoveDigitsFromString(string input)
    {
        return new string(input.Where(c => (c < '0' || c > '9')).ToArray());
    }
}
