/*
 * Reports the operating-system user name of the running process.
 */
using System;

namespace de.ixvivia.Charis.Tools {
  public static class UserEnvironment {
    public static string CurrentUserName() => Environment.UserName;
  }
}
