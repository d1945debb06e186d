/*
 * Produces random sample data, namely keyboard shortcuts and capitalised filler sentences, from
 * one shared Random instance.
 */
using System;
using System.Linq;

namespace de.ixvivia.Charis.Tools {
  /// <summary>
  /// Sample values shown by widgets in preview mode.
  /// </summary>
  public static class RandomValue {
    static readonly Random random = new Random();
    static readonly string[] words = { "lorem", "ipsum", "dolor", "sit", "amet", "consetetur", "sadipscing", "elitr", "sed", "diam", "nonumy", "eirmod", "tempor" };

    public static KeyboardShortcut KeyboardShortcut() {
      // random.Next(26) returns 0..25, so the letter is A..Z.
      var letter = (char)('A' + random.Next(26));
      // The first boolean is random, the second always true and the third always false; the letter
      // also serves as the shortcut's text.
      return new KeyboardShortcut(random.Next(2) == 0, true, false, letter, letter.ToString());
    }

    public static string PlaceholderTextShort() => text(2);

    public static string PlaceholderTextLong() => text(12);

    static string text(int count) {
      // Words are drawn with repetition, so count 2 may give "sed sed".
      var sentence = string.Join(" ", Enumerable.Range(0, count).Select(_ => words[random.Next(words.Length)]));
      // Only the first character is raised; count must be at least 1, or sentence[0] fails.
      return char.ToUpper(sentence[0]) + sentence.Substring(1);
    }
  }
}
