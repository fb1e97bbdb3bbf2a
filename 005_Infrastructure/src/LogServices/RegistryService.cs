/*
 * The cockpit's installation data from the Windows registry (HKEY_LOCAL_MACHINE\SOFTWARE\RVSCockpit):
 * the installation type and the folders of RVS. A value that is absent falls back to a folder
 * below BasePath, which itself defaults to the common application-data folder.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace LogServices
{
    public enum InstallationTypeEnum
    {
        NotInitialized, Server, ServerRR, ZentraleRVS, SatRvs, SatDiag, Aussenstelle, RVSAussenstelle,
        Labor, Sbay, Velnevia, ReychsVerwaltung, SimulatorPC, Testsystem, Production,
        /// <summary>The hand-over dialogs' name of the central installation.</summary>
        HO = ZentraleRVS
    }

    public interface IRegistryService
    {
        InstallationTypeEnum InstallationType { get; }
        string BasePath { get; }
        string RVSPath { get; }
        string RVSTestPath { get; }
        string InitialImportExportPath { get; }
    }

    /// <summary>Reads one named value of the cockpit's registry key; null when it is absent.</summary>
    public interface IRegistryReader
    {
        string GetValue(string name);
    }

    public class WindowsRegistry : IRegistryReader
    {
        public const string Key = @"SOFTWARE\RVSCockpit";

        public string GetValue(string name)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(Key))
                    return key?.GetValue(name)?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>Fixed values for design views and tests: the given installation type, and the folders that are set.</summary>
    public class MockRegistry : IRegistryReader
    {
        public MockRegistry(InstallationTypeEnum installationType, string basePath = null)
        {
            InstallationType = installationType;
            BasePath = basePath;
        }

        public InstallationTypeEnum InstallationType { get; }
        public string BasePath { get; }

        public string GetValue(string name) =>
            name == nameof(InstallationType) ? InstallationType.ToString() : name == nameof(BasePath) ? BasePath : null;
    }

    public class RegistryService : IRegistryService
    {
        private readonly IRegistryReader reader;

        public RegistryService() : this(new WindowsRegistry()) { }

        public RegistryService(IRegistryReader reader)
        {
            this.reader = reader;
        }

        public InstallationTypeEnum InstallationType =>
            Enum.TryParse(reader.GetValue(nameof(InstallationType)), true, out InstallationTypeEnum t) ? t : InstallationTypeEnum.NotInitialized;

        public string BasePath => reader.GetValue(nameof(BasePath))
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RVSCockpit");

        public string RVSPath => reader.GetValue(nameof(RVSPath)) ?? Path.Combine(BasePath, "rvs");

        public string RVSTestPath => reader.GetValue(nameof(RVSTestPath)) ?? Path.Combine(BasePath, "rvstest");

        public string InitialImportExportPath => reader.GetValue(nameof(InitialImportExportPath))
            ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>The cockpit's own temporary folder, created on demand.</summary>
        public static string GetTempPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "RVSCockpit");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
