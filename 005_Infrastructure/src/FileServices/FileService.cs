/*
 * The file operations the cockpit uses, over System.IO. Deleting or asking about a file that is
 * not there is no error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Infrastructure.FileServices
{
    public static class FileService
    {
        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        public static void Delete(string path)
        {
            if (Exists(path)) File.Delete(path);
        }

        /// <summary>Moves a file, replacing the destination.</summary>
        public static void Move(string source, string destination)
        {
            Delete(destination);
            File.Move(source, destination);
        }

        public static string ReadAllText(string path) => File.ReadAllText(path);
        public static void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
        public static void WriteAllLines(string path, string[] lines) => File.WriteAllLines(path, lines);
        public static FileInfo GetFileInfo(string path) => new FileInfo(path);
        public static void SetCreationTime(string path, DateTime time) => File.SetCreationTime(path, time);
        public static void SetLastWriteTime(string path, DateTime time) => File.SetLastWriteTime(path, time);

        /// <summary>The time the file was last written, which a backup records for the database.</summary>
        public static DateTime GetLastUpdateTimestamp(string path) => File.GetLastWriteTime(path);

        public static void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        /// <summary>Empties the folder: every file and subfolder in it goes, the folder itself stays.</summary>
        public static void DeleteFilesAndFoldersRecursively(string path)
        {
            if (!Directory.Exists(path)) return;
            foreach (var f in Directory.GetFiles(path)) File.Delete(f);
            foreach (var d in Directory.GetDirectories(path)) Directory.Delete(d, true);
        }

        /// <summary>
        /// Whether a process of that program (for example "rvs17.exe") is running; with kill, the
        /// running ones are ended. The given log notes what was found.
        /// </summary>
        public static bool IsProcessOpen(string exeName, bool kill = false, LogServices.ILogService log = null)
        {
            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName));
            log?.Information(LogServices.LogItem.Create("{exeName} running: {count}", exeName, processes.Length));
            if (kill)
                foreach (var process in processes)
                    process.Kill();
            return processes.Any();
        }
    }
}
