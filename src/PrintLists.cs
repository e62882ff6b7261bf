using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public static partial class PrintLists
{
    // Pool of StringBuilders.
    private static readonly List<StringBuilder> SBPool = new List<StringBuilder>(new StringBuilder[1] { new StringBuilder() });

	/// <summary>Print a simple list of values.</summary>
	public static string Print<T,K,V> (this T list) where T : IDictionary<K,V> {
		// Same separator as the IEnumerable overload, so dictionaries and plain lists print alike.
		return list.Print (", ");
	}

	/// <summary>Print a simple list of values.</summary>
    public static string Print<T>(this T list) where T:IEnumerable
    {
		return list.Print (", ");
    }

	/// <summary>Print a list of values with the given separator between them.</summary>
	public static string Print<T>(this T list, string separator) where T:IEnumerable
	{
		StringBuilder sb = getPooledSB();
		bool first = true;
		foreach (object item in list)
		{
			if (!first)
				sb.Append(separator);
			sb.Append(item);
			first = false;
		}
		return releasePooledSB(sb);
	}

    /// <summary>
    /// Gets a pooled StringBuilder object that we can temporarily use for performance increases when we need many StringBuilders,
    /// but don't want to keep creating and throwing out a bunch of them all the time.
    /// Once the SB is no longer needed to be used, call releasePooledSB to return it back to the pool.
    /// </summary>
    private static StringBuilder getPooledSB()
    {
        // A StringBuilder with Length zero counts as free; one with content is in use.
        StringBuilder sb = SBPool[0];

        // Stops at the first empty builder; if every builder has content, sb ends on a non-empty
        // one.
        for (int x = 0; x < SBPool.Count && sb.Length > 0; sb = SBPool[x], ++x)
        { /* If sb.Length is zero, it must have been cleared, so it is available. Otherwise, we'll create a new one. */ }

        // No free builder was found, so the pool grows by one new builder, which is handed out.
        if (sb.Length > 0)
        { SBPool.Add(sb = new StringBuilder());}

        return sb;
    }

    /// <summary>
    /// Releases a pooled StringBuilder object when we are finished with it.
    /// Converts the given SB to a string, clears and returns the SB to the pool, and returns the string.
    /// </summary>
    private static string releasePooledSB(StringBuilder sb)
    {
        string str = sb.ToString();
        // Setting Length to zero marks the builder free for getPooledSB without dropping its
        // capacity.
        sb.Length = 0;
        return str;
    }
}
