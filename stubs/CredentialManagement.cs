// Stand-in for the CredentialManagement package (not served by the package registries here),
// which wraps the Windows credential store. Credentials persist for the current user in one file,
// credentials.txt under the user's application-data folder (RVSCockpit), one line per target.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CredentialManagement
{
    public enum PersistanceType { Session = 1, LocalComputer = 2, Enterprise = 3 }

    public class Credential
    {
        private static readonly object FileLock = new object();

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Saved and loaded as text but with no effect on lifetime here: a Session credential stays
        /// in the file, while the Windows store drops session credentials when the logon session
        /// ends.
        /// </summary>
        public PersistanceType PersistanceType { get; set; } = PersistanceType.LocalComputer;

        public static string StorePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RVSCockpit", "credentials.txt");

        public bool Exists() => Read().ContainsKey(Target ?? "");

        public bool Load()
        {
            if (!Read().TryGetValue(Target ?? "", out var fields)) return false;
            Username = fields[1];
            Password = fields[2];
            PersistanceType = (PersistanceType)Enum.Parse(typeof(PersistanceType), fields[3]);
            return true;
        }

        public bool Save()
        {
            if (string.IsNullOrEmpty(Target)) return false;
            var all = Read();
            all[Target] = new[] { Target, Username ?? "", Password ?? "", PersistanceType.ToString() };
            Write(all);
            return true;
        }

        public bool Delete()
        {
            var all = Read();
            if (!all.Remove(Target ?? "")) return false;
            Write(all);
            return true;
        }

        private static Dictionary<string, string[]> Read()
        {
            lock (FileLock)
            {
                if (!File.Exists(StorePath)) return new Dictionary<string, string[]>();
                return File.ReadAllLines(StorePath).Where(l => l.Length > 0)
                    .Select(l => l.Split('\t').Select(Uri.UnescapeDataString).ToArray())
                    .ToDictionary(f => f[0]);
            }
        }

        private static void Write(Dictionary<string, string[]> all)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                File.WriteAllLines(StorePath, all.Values.Select(f => string.Join("\t", f.Select(Uri.EscapeDataString))));
            }
        }
    }
}
