/*
 * The cockpit's own settings: the Reych with its instances, who owns the database, the last backup
 * and hand-over, the folders and files of RVS, and where updates are downloaded from.
 */
using RVSCockpit.Models.Backup;
using RVSCockpit.Models.ReychsStammdaten;
using System;

namespace SettingsService.Interfaces
{
    public interface ISettingsManager
    {
        Reych Reych { get; set; }
        BackupIdentifier LastBackup { get; set; }
        Guid CurrentDbOwnerGuid { get; set; }
        DateTime? ExportTimestamp { get; set; }
        string PathToBackup { get; set; }
        string PathToLastExport { get; set; }
        bool CheckForUpdateAtStartup { get; set; }
        DownloadSourceEnum DownloadSource { get; set; }

        string RvsDbFullPath { get; }
        string RvsAltFullPath { get; }
        string RvsVersionFilename { get; }
        string RvsUpdateFilename { get; }
        string AvsUnzipPath { get; }
        string AvsUpdateFn { get; }
        string RvsCockpitDownloadPath { get; }
        string Rvs17DownloadPath { get; }
        string UpgradeBaseUri { get; }
        string DownloadBaseUri { get; }

        bool DoIHaveDbOwnership();
        void SetUpdateSource(string source);
        string TranslateUriToTest(string uri);
        void Save();
    }
}
