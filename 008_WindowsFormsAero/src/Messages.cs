/*
 * Returns the library's localized strings by name through one shared ResourceManager.
 */
using System.Resources;

namespace WindowsFormsAero
{
    /// <summary>
    /// The library's messages, from Messages.resx.
    /// </summary>
    internal static class Messages
    {
        private static readonly ResourceManager Resources = new ResourceManager(typeof(Messages));

        public static string GetString(string name)
        {
            // ResourceManager.GetString returns null for a name that has no entry.
            return Resources.GetString(name);
        }
    }
}
