/*
 * Makes strings unique by suffixing repeats with a running count, e.g. a, a, b, a becomes a,
 * a_(1), b, a_(2).
 */
using System.Collections.Generic;

namespace TELSAZO.Pack.Extensions;

internal static class Array_Extensions
{
    public static string[] ToUniqueWithNumericSuffix(this System.Array list)
    {
        Dictionary<string, int> counts = new();
        List<string> newList = new();

        foreach (string item in list)
        {
            if (counts.ContainsKey(item))
            {
                counts[item]++;
                newList.Add($"{item}_({counts[item]})");
            }

            else
            {
                // The first occurrence stores 0 and keeps its plain name, so the first repeat gets
                // suffix 1.
                counts[item] = 0;
                newList.Add(item);
            }
        }

        return newList.ToArray();
    }
}
