/*
 * Stores, reads and deletes one generic Windows credential per instance, keyed by a target built
 * from installation type and instance GUID, with the instance's Rittername as user name.
 * CredentialUtil does the work and logs each outcome with the caller's file, member and line.
 * CredentialUtilHelper adds null checks and turns saving into delete-then-save. The logger is
 * looked up lazily from the service locator, and every log call copes with its absence.
 */
using CommonServiceLocator;
using CredentialManagement;
using LogServices;
using RVSCockpit.Models.ReychsDescriptor;
using System.Runtime.CompilerServices;

namespace RVSCockpit.DAL.Services
{
    public static class CredentialUtil
    {
        /// <summary>
        /// Stays null until a locator provider is set; each call retries the lookup until it
        /// succeeds, after which the instance is kept.
        /// </summary>
        private static ILogService log;
        /// <summary>
        /// Example: installation type T and GUID g give "RVS-Cockpit:T:g", so two instances share
        /// an entry only if both type and GUID match.
        /// </summary>
        private static string GetTarget(RVSInstance instance)
        {
            return string.Format("RVS-Cockpit:{0}:{1}", instance.InstallationType, instance.InstanceGuid.ToString());
        }
        private static void SetLog()
        {
            if (log != null)
                return;
            if (ServiceLocator.IsLocationProviderSet)
                log = ServiceLocator.Current.GetInstance<ILogService>();
        }

        /// <summary>
        /// Existence is tested by a full load through GetCredential, which logs its own line; since
        /// no caller info is passed on, that line names this method as its source.
        /// </summary>
        public static bool HasCredentialsSaved(RVSInstance instance, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            SetLog();
            var target = GetTarget(instance);
            bool hasCredentialSaved = GetCredential(instance) != null;
            log?.Information(LogItem.Create(string.Format("HasCredentialsSaved = {0}", hasCredentialSaved)), sourceFile, sourceMember, sourceLine);
            return hasCredentialSaved;
        }
        /// <summary>
        /// Returns null when Load finds no entry for the target; otherwise it returns the stored
        /// user name and password wrapped in CockpitCredentials.
        /// </summary>
        public static CockpitCredentials GetCredential(RVSInstance instance, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            SetLog();
            var target = GetTarget(instance);
            var cred = new Credential();
            cred.Target = target;
            if (!cred.Load())
            {
                log?.Information(LogItem.Create("GetCredential: No Password stored {@RVSInstance}", instance), sourceFile, sourceMember, sourceLine);
                return null;
            }
            log?.Information(LogItem.Create("GetCredential: Password retrieved {@RVSInstance}", instance), sourceFile, sourceMember, sourceLine);
            return new CockpitCredentials(cred.Username, cred.Password);
        }
        /// <summary>
        /// Saves the instance's user name and the given password under the instance's target with
        /// the chosen persistence, local computer by default, and returns Save's result. Only
        /// whether saving worked is logged, never the password.
        /// </summary>
        public static bool SetCredentials(RVSInstance instance, string password, PersistanceType persistenceType = PersistanceType.LocalComputer, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            SetLog();
            var target = GetTarget(instance);

            var cred = new Credential();
            cred.Target = target;
            cred.Username = instance.Rittername;
            cred.Password = password;
            cred.PersistanceType = persistenceType;
            var result = cred.Save();
            string verb = result ? "stored" : "not stored";
            log?.Information(LogItem.Create("SetCredentials: Password {nstore} for {@RVSInstance}", verb, instance), sourceFile, sourceMember, sourceLine);
            return result;
        }
        /// <summary>
        /// Returns Delete's result unchanged, after logging it.
        /// </summary>
        public static bool RemoveCredentials(RVSInstance instance, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            SetLog();
            var target = GetTarget(instance);
            var cred = new Credential();
            cred.Target = target;
            var result = cred.Delete();
            string verb = result ? "deleted" : "not deleted";
            log?.Information(LogItem.Create("RemoveCredentials: Password {nstore} for {@RVSInstance}", verb, instance), sourceFile, sourceMember, sourceLine);
            return result;
        }

        /// <summary>
        /// Uses a fixed target and user name that are not tied to any instance. An existing entry
        /// is left untouched whatever it contains; only a missing one is created, persisted for the
        /// local computer.
        /// </summary>
        public static void CreateRVS15CredentialIfNotExists([CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            SetLog();
            var target = "FMP: rvs";
            var username = "ambt";
            var cred = new Credential();
            cred.Target = target;
            if (cred.Load())
            {
                log?.Information(LogItem.Create("RVS Credentials vorhanden."));
                return;
            }
            cred.Username = username;
            cred.Password = "";
            cred.PersistanceType = PersistanceType.LocalComputer;
            var result = cred.Save();
            string verb = result ? "stored" : "not stored";
            log?.Information(LogItem.Create("CreateRVS17CredentialIfNotExists: Password {nstore} ", verb), sourceFile, sourceMember, sourceLine);
            return;
        }
    }
    /// <summary>
    /// Password is marked NotLogged, so structured logging of this object leaves it out.
    /// </summary>
    public class CockpitCredentials
    {
        public CockpitCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }
        public string Username { get; set; }
        [Destructurama.Attributed.NotLogged]
        public string Password { get; set; }
    }

    /// <summary>
    /// Treats a null instance as nothing to do, returning false for queries and changes and null
    /// for reads before CredentialUtil is reached, whose target building would otherwise
    /// dereference the instance.
    /// </summary>
    public static class CredentialUtilHelper
    {
        public static bool HasCredentialsSaved(this RVSInstance instance, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            if (instance == null)
                return false;
            return CredentialUtil.HasCredentialsSaved(instance, sourceFile, sourceMember, sourceLine);
        }
        public static CockpitCredentials GetCredential(this RVSInstance instance, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            if (instance == null)
                return null;
            return CredentialUtil.GetCredential(instance, sourceFile, sourceMember, sourceLine);
        }
        /// <summary>
        /// An existing entry is removed first, then the new one saved. The inner check and removal
        /// pass no caller info, so their log lines name this helper as source.
        /// </summary>
        public static bool SetCredentials(RVSInstance instance, string password, PersistanceType persistenceType = PersistanceType.LocalComputer, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            if (instance == null)
                return false;
            // erst löschen, dann speichern
            if (HasCredentialsSaved(instance))
                RemoveCredentials(instance);
            return CredentialUtil.SetCredentials(instance, password, persistenceType, sourceFile, sourceMember, sourceLine);
        }
        public static bool RemoveCredentials(RVSInstance instance, [CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            if (instance == null)
                return false;
            return CredentialUtil.RemoveCredentials(instance, sourceFile, sourceMember, sourceLine);
        }
        /// <summary>
        /// Passes straight through; there is no instance to check here.
        /// </summary>
        public static void CreateRVS15CredentialIfNotExists([CallerFilePath] string sourceFile = null, [CallerMemberName] string sourceMember = null, [CallerLineNumber] int sourceLine = 0)
        {
            CredentialUtil.CreateRVS15CredentialIfNotExists(sourceFile, sourceMember, sourceLine);
        }
    }
}
