/*
 * Checks how ArgumentParser turns arguments into key/value entries. Semicolon-separated pairs in
 * one argument give the same entries as separate arguments, keys match in any case, and null or
 * empty input yields no entries.
 */
using Xunit;

namespace de.ixvivia.Charis.Tests {
  public class ArgumentParserTests {
    [Fact]
    public void OneArgumentAndSeveralArgumentsGiveTheSameEntries() {
      var joined = new ArgumentParser(new[] { "userDatabaseFileName=/tmp/a.db;loidAsPrimaryKey=true" });
      var split = new ArgumentParser(new[] { "userDatabaseFileName=/tmp/a.db", "loidAsPrimaryKey=true" });
      foreach (var parser in new[] { joined, split }) {
        Assert.Equal("/tmp/a.db", parser.GetValue("USERDATABASEFILENAME"));
        Assert.Equal("true", parser.GetValue("loidAsPrimaryKey"));
      }
    }

    [Fact]
    public void LastKeyWinsAndOnlyTheFirstValuePartIsKept() {
      // "X=2" overrides "x=1"; in "k=a=b" only the text between the first and second '=' is kept;
      // "flag" gives a key with no value; the empty segment and "=orphan" add no key.
      var parser = new ArgumentParser(new[] { "x=1;X=2;k=a=b;flag;;=orphan" });
      Assert.Equal("2", parser.GetValue("x"));
      Assert.Equal("a", parser.GetValue("k"));
      Assert.True(parser.ContainsKey("flag"));
      Assert.Null(parser.GetValue("flag"));
      Assert.False(parser.ContainsKey(""));
      Assert.Null(parser.GetValue("missing"));
    }

    [Fact]
    public void NoArgumentsGiveNoEntries() {
      Assert.False(new ArgumentParser(null).ContainsKey("x"));
      Assert.False(new ArgumentParser(new string[0]).ContainsKey("x"));
    }
  }
}
