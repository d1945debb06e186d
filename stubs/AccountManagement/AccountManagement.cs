// Stand-in for System.DirectoryServices.AccountManagement (Windows domain directory).
// There is no directory service here: a context opens, and a lookup finds no one.
using System;

namespace System.DirectoryServices.AccountManagement {
  public enum ContextType { Machine, Domain, ApplicationDirectory }

  public class PrincipalContext : IDisposable {
    public PrincipalContext(ContextType contextType) { ContextType = contextType; }
    public ContextType ContextType { get; }
    public void Dispose() { }
  }

  public class UserPrincipal {
    public string GivenName { get; set; }
    public string Surname { get; set; }
    public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue) => null;
  }
}
