/*
 * Holds the connection and file settings for the user database as a lazily created singleton. The
 * constructor loads them from the registry through RegistryProxy, and saveSettings writes them
 * back whenever a persisted property changes. Two BackgroundWorkers run in the background. One
 * checks the chosen database: is the host reachable, is the database empty, does it hold the core
 * tables that Product.IsCore expects. The other queries sys.databases on the host and raises
 * AvailableUserDatabasesUpdated when the list changed. Each worker runs at most once at a time and
 * queues one rerun through a flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Threading;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Objects;
using de.ixvivia.Charis.Tools;

namespace de.ixvivia.Charis.Forms {
    public class Settings {
        /// <summary>
        /// Created on the first read of Singleton; that getter takes no lock.
        /// </summary>
        private static Settings singleton;

        /// <summary>
        /// 0 uses host, database name and credentials; 1 uses UserDatabaseFileName. The background
        /// check and the list refresh do work only when this is 0.
        /// </summary>
        private int databaseTabPageIndex;
        /// <summary>
        /// Most recent first. On restore, its first entry becomes the host name.
        /// assureInRecentlyUsedDatabaseHosts replaces it with a new list rather than changing it.
        /// </summary>
        private IList<string> recentlyUsedDatabaseHosts = new List<string>();
        private string databaseHostName;
        private string userDatabaseName;
        private bool integratedSecurity;
        private string username;
        private string password;
        private bool savePassword;
        private string userDatabaseFileName;
        private string codingFolderName;
        /// <summary>
        /// True only while restoreSettings runs, so saveSettings and
        /// assureInRecentlyUsedDatabaseHosts do nothing while fields are being loaded.
        /// </summary>
        private bool restoreSettingsOngoing;
        /// <summary>
        /// Set when a check is requested while one is running. The completed handler clears it and
        /// starts one more run, and the running worker reads it to give up stale work.
        /// </summary>
        private bool rerunUserDatabaseChecker;
        private bool rerunAvailableUserDatabasesUpdater;

        private readonly BackgroundWorker userDatabaseChecker = new BackgroundWorker();
        private readonly BackgroundWorker availableUserDatabasesUpdater = new BackgroundWorker();

        public event EventHandler<string> UserDatabaseCheckFailed;
        public event EventHandler<IList<string>> AvailableUserDatabasesUpdated;

        /// <summary>
        /// The last list published through AvailableUserDatabasesUpdated. It stays null until the
        /// first non-empty result, because isSameList treats null and empty as equal.
        /// </summary>
        private IList<string> availableUserDatabases;

        /// <summary>
        /// Fields are restored before either worker starts, so the first check and the first list
        /// query see the stored values.
        /// </summary>
        private Settings()
        {
            restoreSettings();

            userDatabaseChecker.RunWorkerCompleted += userDatabaseCheckerCompleted;
            userDatabaseChecker.DoWork += userDatabaseCheckerDoWork;
            CheckUserDatabaseAsync();

            availableUserDatabasesUpdater.RunWorkerCompleted += availableUserDatabasesUpdaterCompleted;
            availableUserDatabasesUpdater.DoWork += availableUserDatabasesUpdaterDoWork;
            UpdateAvailableUserDatabasesAsync();
        }

        private void userDatabaseCheckerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Uses the same lock as CheckUserDatabaseAsync, so the flag test, reset and restart
            // cannot interleave with a new request.
            lock (userDatabaseChecker)
            {
                if (!rerunUserDatabaseChecker) return;

                rerunUserDatabaseChecker = false;
                CheckUserDatabaseAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread and can run while the updater's thread is also active.
        /// </summary>
        private void userDatabaseCheckerDoWork(object sender, DoWorkEventArgs e)
        {
            if (DatabaseTabPageIndex != 0) return;
            if (!IsValid) return;

            // One-second pause. If another request arrives meanwhile, this run exits and the
            // queued rerun does the check with the newer values.
            Thread.Sleep(1000);
            if (rerunUserDatabaseChecker) return;

            try
            {
                CheckUserDatabase();
            }
            catch (Exception exception)
            {
                // A failure from a check that a newer request has already superseded is not
                // reported.
                if (rerunUserDatabaseChecker) return;

                // Raised on the worker thread with only the exception message.
                UserDatabaseCheckFailed?.Invoke(this, exception.Message);
            }
        }

        private void availableUserDatabasesUpdaterCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Starts one queued refresh if a request came in while the last one ran; unlike the
            // checker, this takes no lock.
            if (!rerunAvailableUserDatabasesUpdater) return;

            rerunAvailableUserDatabasesUpdater = false;
            UpdateAvailableUserDatabasesAsync();
        }

        private void availableUserDatabasesUpdaterDoWork(object sender, DoWorkEventArgs e)
        {
            // The 100 ms pause lets a burst of property changes end in a single query, since each
            // change during it sets the rerun flag.
            Thread.Sleep(100);
            if (rerunAvailableUserDatabasesUpdater) return;
            if (DatabaseTabPageIndex != 0) return;

            var availableDatabases = new List<string>();

            try
            {
                // A return inside try still runs finally. With an empty list and a non-empty
                // previous list, finally replaces it with the empty list and raises the event.
                if (!IsValidForUpdatingAvailableUserDatabases) return;

                // Connects to master with a 2-second timeout. Integrated security sends
                // Trusted_Connection instead of user and password.
                var builder = new DbConnectionStringBuilder();
                builder["server"] = DatabaseHostName;
                builder["database"] = "master";
                if (IntegratedSecurity)
                    builder["Trusted_Connection"] = "true";
                else
                {
                    builder["User Id"] = Username;
                    builder["Password"] = Password;
                }
                builder["Connection Timeout"] = "2";
                var connectionString = builder.ConnectionString;

                using var connection = SqlFactory.CreateConnection(connectionString);
                connection.Open();
                // Leaves out the four system databases and any name containing $, sorted by name.
                using var command
                    = SqlFactory.CreateCommand(
                        "select [name] from sys.databases where [name] not in ('master', 'model', 'msdb', 'tempdb') and [name] not like '%$%' order by [name]",
                        connection);
                using var dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    // Stops reading once a newer request is queued; finally then skips publishing
                    // because the flag is set.
                    if (rerunAvailableUserDatabasesUpdater) return;

                    availableDatabases.Add(dataReader[0] as string);
                }

                // Reached only after a successful query. The host moves to the front of the recent
                // list, and saveSettings stores it, which also queues a database check.
                assureInRecentlyUsedDatabaseHosts();
                saveSettings();
            }
            catch (Exception)
            {
                // nop!
            }
            finally
            {
                // Publishes only when no newer request is pending and the list differs. If the
                // query failed partway, whatever names were read before the error are still
                // published.
                if (rerunAvailableUserDatabasesUpdater is false)
                    if (!isSameList(availableDatabases, availableUserDatabases))
                    {
                        availableUserDatabases = availableDatabases;
                        AvailableUserDatabasesUpdated?.Invoke(this, availableUserDatabases);
                    }
            }
        }

        /// <summary>
        /// Null and empty count as equal; otherwise the lists are compared element by element, in
        /// order, with object.Equals. Example: null vs [] gives true; [a,b] vs [b,a] gives false.
        /// </summary>
        private bool isSameList(IList<string> first, IList<string> second)
        {
            if ((first == null || !first.Any()) && (second == null || !second.Any())) return true;
            if (first == null || !first.Any()) return false;
            if (second == null || !second.Any()) return false;
            if (first.Count != second.Count) return false;

            return !first.Where((t, i) => !Equals(t, second[i])).Any();
        }

        /// <summary>
        /// Synchronous and throws on failure. It returns quietly when tab 0 is not selected, the
        /// settings are invalid, or the database is new or has no tables.
        /// </summary>
        public void CheckUserDatabase()
        {
            if (DatabaseTabPageIndex != 0)
                return;
            if (!IsValid) return;
            if (!canConnectToDatabaseHost()) throw new Exception("Cannot connect to database host " + DatabaseHostName + "!");
            // A database that cannot be read counts as new, so only a readable database with
            // tables is checked against the product type.
            if (isNewOrEmptyDatabase()) return;

            var isCoreDatabase = this.isCoreDatabase();
            // A core product needs every core table to be present; any other product rejects a
            // database that has them all.
            if (Product.IsCore && !isCoreDatabase) throw new Exception("Selected database is not a model database!");
            if (!Product.IsCore && isCoreDatabase) throw new Exception("Selected database is a model database!");
        }

        /// <summary>
        /// At most one check runs at a time, with at most one more queued. The lock is taken
        /// because the updater's worker thread also calls this, through saveSettings.
        /// </summary>
        public void CheckUserDatabaseAsync()
        {
            lock (userDatabaseChecker)
            {
                if (userDatabaseChecker.IsBusy)
                {
                    rerunUserDatabaseChecker = true;
                    return;
                }

                userDatabaseChecker.RunWorkerAsync();
            }
        }

        public void UpdateAvailableUserDatabasesAsync()
        {
            // Same scheme of one run plus one queued rerun as the checker, but without a lock.
            if (availableUserDatabasesUpdater.IsBusy)
            {
                rerunAvailableUserDatabasesUpdater = true;
                return;
            }

            availableUserDatabasesUpdater.RunWorkerAsync();
        }

        private bool canConnectToDatabaseHost()
        {
            try
            {
                // With integrated security, username and password are passed to DatabaseSettings
                // as null. Any exception counts as unreachable.
                return Database.CheckConnection(new DatabaseSettings("master", DatabaseHostName, IntegratedSecurity ? null : Username, IntegratedSecurity ? null : Password).ConnectionString());
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool isNewOrEmptyDatabase()
        {
            try
            {
                return !Database.ExistingTables(new DatabaseSettings(UserDatabaseName, DatabaseHostName, IntegratedSecurity ? null : Username, IntegratedSecurity ? null : Password)).Any();
            }
            catch (Exception)
            {
                return true; // no: cannot connect..., it's new!
            }
        }

        private bool isCoreDatabase()
        {
            try
            {
                return Database.ExistingTables(new DatabaseSettings(UserDatabaseName, DatabaseHostName, IntegratedSecurity ? null : Username, IntegratedSecurity ? null : Password)).ContainsAllIgnoreCase(DatabaseSettings.CoreTableNames);
            }
            catch (Exception)
            {
                // A read failure counts as a core database, so for a non-core product it leads to
                // the "is a model database" error.
                return true;
            }
        }

        public int DatabaseTabPageIndex
        {
            get => databaseTabPageIndex;
            set
            {
                // Changing the tab saves all settings and, through saveSettings, queues a database
                // check.
                if (databaseTabPageIndex == value) return;

                databaseTabPageIndex = value;
                saveSettings();
            }
        }

        public IList<string> RecentlyUsedDatabaseHosts => recentlyUsedDatabaseHosts;

        public string DatabaseHostName
        {
            get => databaseHostName;
            set
            {
                // The host is not written by itself. It is stored only as part of the recent host
                // list, after a successful list query.
                if (Equals(databaseHostName, value)) return;

                databaseHostName = value;
                UpdateAvailableUserDatabasesAsync();
            }
        }

        public string UserDatabaseName
        {
            get => userDatabaseName;
            set
            {
                if (Equals(userDatabaseName, value)) return;

                userDatabaseName = value;
                saveSettings();
            }
        }

        public bool IntegratedSecurity
        {
            get => integratedSecurity;
            set
            {
                // IntegratedSecurity, Username and Password only trigger a list refresh here. They
                // reach the registry when that refresh succeeds or another setter saves.
                if (integratedSecurity == value) return;

                integratedSecurity = value;
                UpdateAvailableUserDatabasesAsync();
            }
        }

        public string Username
        {
            get => username;
            set
            {
                if (Equals(username, value)) return;

                username = value;
                UpdateAvailableUserDatabasesAsync();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (Equals(password, value)) return;

                password = value;
                UpdateAvailableUserDatabasesAsync();
            }
        }

        public bool SavePassword
        {
            get => savePassword;
            set
            {
                // When false, saving writes an empty string in place of the password.
                if (savePassword == value) return;

                savePassword = value;
                saveSettings();
            }
        }

        public string CodingFolderName
        {
            get => codingFolderName;
            set
            {
                if (Equals(codingFolderName, value)) return;

                codingFolderName = value;
                saveSettings();
            }
        }

        public string UserDatabaseFileName
        {
            get => userDatabaseFileName;
            set
            {
                if (Equals(userDatabaseFileName, value)) return;

                userDatabaseFileName = value;
                saveSettings();
            }
        }

        public static Settings Singleton
        {
            get
            {
                // The first access builds the instance, which restores settings and starts both
                // workers.
                if (singleton != null) return singleton;

                singleton = new Settings();
                return singleton;
            }
        }

        public bool IsValid
        {
            get
            {
                // && binds tighter than ||, so this reads (tab 0 with host, name and credentials,
                // or tab 1 with a file name), and, for a core product, a coding folder. Example:
                // tab 1 with a file set and a non-core product is valid without any host.
                return ((DatabaseTabPageIndex == 0
                         && !string.IsNullOrWhiteSpace(DatabaseHostName)
                         && !string.IsNullOrWhiteSpace(UserDatabaseName)
                         && HasCredentials
                     || DatabaseTabPageIndex == 1
                     && !string.IsNullOrWhiteSpace(UserDatabaseFileName))
                     && (!Product.IsCore
                         || !string.IsNullOrWhiteSpace(CodingFolderName)));
            }
        }

        public bool IsValidForUpdatingAvailableUserDatabases
        {
            get
            {
                // No database name is needed, since the list query connects to master.
                return DatabaseTabPageIndex == 0
                    && !string.IsNullOrWhiteSpace(DatabaseHostName)
                    && HasCredentials;
            }
        }

        public string ValidationMessage
        {
            get
            {
                // Returns the first missing item as text, in the order of IsValid's conditions, or
                // null when none is found.
                if (DatabaseTabPageIndex == 0)
                    {
                        if (string.IsNullOrWhiteSpace(DatabaseHostName)) return "database host name is missing";
                        if (string.IsNullOrWhiteSpace(UserDatabaseName)) return "user database name is missing";
                        if (!IntegratedSecurity)
                        {
                            if (string.IsNullOrWhiteSpace(Username)) return "username is missing";
                            if (string.IsNullOrWhiteSpace(Password)) return "password is missing";
                        }
                    }

                if (DatabaseTabPageIndex == 1 && string.IsNullOrWhiteSpace(UserDatabaseFileName))
                        return "user database filename is missing";
                if (Product.IsCore && string.IsNullOrWhiteSpace(CodingFolderName))
                        return "coding foldername is missing";

                return null;
            }
        }

        /// <summary>
        /// Integrated security needs nothing else; otherwise both username and password must be
        /// non-blank.
        /// </summary>
        public bool HasCredentials => IntegratedSecurity || (!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password));

        private void saveSettings()
        {
            if (restoreSettingsOngoing) return;

            // Writes every persisted value, not only the changed one, then queues a database
            // check. Nulls are stored as empty strings, and booleans as 1 or 0.
            RegistryProxy.SetCharisValue("DatabaseTabPageIndex", databaseTabPageIndex);
            RegistryProxy.SetCharisValue("RecentUserDatabaseFile", UserDatabaseFileName ?? "");
            RegistryProxy.SetCharisValue("RecentlyUsedDatabaseHosts", recentlyUsedDatabaseHosts?.ToCommaSeparatedString() ?? "");
            RegistryProxy.SetCharisValue("RecentUserDatabase", UserDatabaseName ?? "");
            RegistryProxy.SetCharisValue("RecentlyUsedIntegratedSecurity", IntegratedSecurity ? 1 : 0);
            RegistryProxy.SetCharisValue("RecentlyUsedUsername", Username ?? "");
            RegistryProxy.SetCharisValue("RecentlyUsedPassword", SavePassword ? Password ?? "" : "");
            RegistryProxy.SetCharisValue("SavePassword", SavePassword ? 1 : 0);
            RegistryProxy.SetCharisValue("CodingFolder", CodingFolderName ?? "");

            CheckUserDatabaseAsync();
        }

        private void restoreSettings()
        {
            restoreSettingsOngoing = true;
            try
            {
                // A missing or non-int value falls back to 0 or null; integrated security and
                // SavePassword are true only for a stored 1.
                databaseTabPageIndex = RegistryProxy.GetCharisValue("DatabaseTabPageIndex", 0) as int? ?? 0;
                recentlyUsedDatabaseHosts = (RegistryProxy.GetCharisValue("RecentlyUsedDatabaseHosts") as string)?.ToStringList() ?? new List<string>();
                // There is no separate host key; the first recent host is used.
                databaseHostName = recentlyUsedDatabaseHosts?.FirstOrDefault();
                userDatabaseFileName = RegistryProxy.GetCharisValue("RecentUserDatabaseFile") as string;
                userDatabaseName = RegistryProxy.GetCharisValue("RecentUserDatabase") as string;
                integratedSecurity = Equals(RegistryProxy.GetCharisValue("RecentlyUsedIntegratedSecurity") as int?, 1);
                username = RegistryProxy.GetCharisValue("RecentlyUsedUsername") as string;
                password = RegistryProxy.GetCharisValue("RecentlyUsedPassword") as string;
                savePassword = Equals(RegistryProxy.GetCharisValue("SavePassword") as int?, 1);
                codingFolderName = RegistryProxy.GetCharisValue("CodingFolder") as string;
            }
            finally
            {
                restoreSettingsOngoing = false;
            }
        }

        private void assureInRecentlyUsedDatabaseHosts()
        {
            if (restoreSettingsOngoing) return;
            if (string.IsNullOrWhiteSpace(DatabaseHostName)) return;

            // Puts the current host first and keeps the other hosts in their earlier order without
            // duplicates (case-sensitive). Example: host B with [A,B,C] gives [B,A,C].
            var hostList = new List<string> { DatabaseHostName };
            if (recentlyUsedDatabaseHosts != null)
                foreach (var host in recentlyUsedDatabaseHosts)
                    if (!hostList.Contains(host))
                        hostList.Add(host);

            recentlyUsedDatabaseHosts = hostList;
        }
    }
}
