using System.IO;
using System.Reflection;

namespace StartupHelper
{
    public partial class StartupManager
    {
        private string workingDirectoryUsr_;
        internal readonly string startupDirectory_;
        private readonly Telemetry telem_;

        /// <summary>
        /// The full path of the program that is started.
        /// </summary>
        internal string CommandLinePath { get; }

        /// <summary>
        /// The arguments given to the last <see cref="Register"/>, placed before the startup marker.
        /// </summary>
        internal string UserArguments { get; private set; }

        /// <param name="applicationImage">The program to start; by default the entry assembly of this process.</param>
        public StartupManager(string name, RegistrationScope registrationScope = RegistrationScope.Local, StartupProviders provider = StartupProviders.Registry, string applicationImage = null)
        {
            Name = name;
            RegistrationScope = registrationScope;
            NeedsAdministrativePrivileges = registrationScope == RegistrationScope.Global;
            Provider = provider;
            ApplicationImage = applicationImage ?? Assembly.GetEntryAssembly().Location;
            CommandLinePath = Path.GetFullPath(ApplicationImage);
            WorkingDirectory = Path.GetDirectoryName(CommandLinePath);
            startupDirectory_ = provider == StartupProviders.Registry ? @"Software\Microsoft\Windows\CurrentVersion\Run" : @"\";
            telem_ = new Telemetry(this);
            IsRegistered = PlatformXplat.IsRegistered(this);
        }
    }
}
