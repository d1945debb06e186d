/*
 * Joins strings and tests case-insensitive membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace de.ixvivia.Charis.Tools {
  public static class EnumerableExtension {
    /// <summary>
    /// A null sequence gives null, not an empty string.
    /// </summary>
    public static string ToCommaSeparatedString(this IEnumerable<string> values) => values == null ? null : string.Join(", ", values);

    /// <summary>
    /// A null collection contains nothing; each entry is compared through IsEqualIgnoreCase.
    /// </summary>
    public static bool ContainsIgnoreCase(this IEnumerable<string> values, string value) => values != null && values.Any(v => v.IsEqualIgnoreCase(value));

    /// <summary>
    /// An empty required list is always satisfied.
    /// </summary>
    public static bool ContainsAllIgnoreCase(this IEnumerable<string> values, IEnumerable<string> required) => required.All(values.ContainsIgnoreCase);
  }
}
