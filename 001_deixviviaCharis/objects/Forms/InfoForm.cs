/*
 * Builds a read-only text window that lists the product, the entry assembly's full version, both
 * database settings, the coding folder, the user and the runtime. Each is shown as one "label:
 * value" line, and the window has a Close button.
 */
using System;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Tools;
using System.Windows.Forms;

namespace de.ixvivia.Charis.Forms {
  /// <summary>
  /// About the running program: product, version, databases, folders and runtime.
  /// </summary>
  public class InfoForm : TextForm {
    public InfoForm() : base("Info", string.Join(Environment.NewLine,
      $"product: {Product.Identification}",
      $"version: {new AssemblyInformation(Product.EntryAssembly).VersionFull}",
      $"user database: {DatabaseSettings.UserDatabase}",
      $"model database: {DatabaseSettings.ModelDatabase}",
      $"coding folder: {RuntimeSettings.CodingFolder}",
      $"user: {UserEnvironment.CurrentUserName()}",
      $"runtime: {Environment.Version} on {Environment.OSVersion}")) {
      // The button both carries DialogResult.OK and closes the form itself when clicked.
      AddButton("Close", DialogResult.OK).Click += (s, e) => Close();
    }
  }
}
