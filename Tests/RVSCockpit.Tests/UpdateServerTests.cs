/*
 * Drives the program's update checks, downloads, archive imports and database installation against
 * files written into a local HTTP server's folder, and asserts on the statuses and files they
 * produce. The static environment and server are built once for the class. The constructor runs
 * before each test: it activates the environment, points both update sources at the server with
 * production selected, and empties the RVS folder, so each test starts with the same settings and
 * no leftover version or database file. Serve places content under the server root and returns its
 * URL. The two database-update tests call OfferDatabaseUpdate and then DownloadAndInstall: the
 * first stages and serves a package and returns what the update check reports, and the second
 * downloads that package and runs the local installer on it.
 */
using Ionic.Zip;
using LogServices;
using RVSCockpit.DAL.Services;
using RVSCockpit.DAL.UpdateRVS;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.Models.CockpitVersion;
using RVSCockpit.Models.RVS15Version;
using RVSCockpit.ViewModels.PopupOverlay;
using RVSCockpit.ViewModels.Settings;
using SettingsService;
using Infrastructure.Constants;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Unity;
using Xunit;

namespace RVSCockpit.Tests
{
    /// <summary>
    /// The start's update checks, the cockpit's self-update and the database update, against a local
    /// update server. DbUpdateInfoServices keeps the services it first finds for the whole process,
    /// as the program does, so these tests share one environment.
    /// </summary>
    public class UpdateServerTests
    {
        /// <summary>
        /// Static, so every test in the class runs against this one environment and its
        /// Aussenstelle installation type.
        /// </summary>
        private static readonly TestEnvironment env = new TestEnvironment(InstallationTypeEnum.RVSAussenstelle);
        /// <summary>
        /// Serves the folder "server" below the environment's base path; Serve writes into
        /// server.Root and builds its URLs from server.BaseUrl.
        /// </summary>
        private static readonly LocalHttpServer server = new LocalHttpServer(Path.Combine(env.BasePath, "server"));

        public UpdateServerTests()
        {
            env.Activate();
            env.Settings.ProductionServer = server.BaseUrl;
            // The test source is the production URL plus /test, so test-server files are served
            // with Serve("test/..."), and the first test's asserted URLs contain /test/.
            env.Settings.TestServer = server.BaseUrl + "/test";
            // Production is reselected before every test because the environment is static, and a
            // test that switches to the test source would otherwise leave it in place for the next
            // test.
            env.Settings.SetUpdateSource("Production");
            // Removes version and database files an earlier test left in the RVS folder; only
            // files are deleted, and subfolders stay.
            foreach (var file in Directory.GetFiles(env.Registry.RVSPath)) File.Delete(file);
        }

        /// <summary>
        /// Creates any missing folders first and overwrites an existing file, so a test replaces
        /// whatever an earlier test served at the same path. Example: Serve("cockpit/Setup.msi", s)
        /// writes server.Root/cockpit/Setup.msi and returns BaseUrl + "/cockpit/Setup.msi".
        /// </summary>
        private static string Serve(string relativePath, string content)
        {
            var file = Path.Combine(server.Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return server.BaseUrl + "/" + relativePath;
        }

        private static VersionInfo NewCockpitVersion(string setupUrl) =>
            new VersionInfo { NextVersion = new VersionInfoNextVersion { Value = "99.0.0.0", UpgradeUrl = setupUrl } };

        [Fact]
        public void StartWithTestSourceReadsCockpitAndDatabaseInformationFromTheTestServer()
        {
            // The version file names the setup under the production path, while the assertion
            // below expects /test/cockpit/Setup.msi, so the test expects the check to place the
            // download URL under the selected source.
            var versionXml = NewCockpitVersion(server.BaseUrl + "/cockpit/Setup.msi").ToXmlString();
            Serve("test/cockpit/VersionAussenstelle.xml", versionXml);
            // Database offer for the test source, with remote version 7.3.0 and download folder
            // /test/rvs. The constructor left no version file in the RVS folder, so a complete
            // update is expected.
            Serve("test/rvs/RvsUpdate_Uhuversum.xml", new RvsUpdateInfo(new RvsVersion(new Version(7, 3, 0))) { DownloadUrlToDb = server.BaseUrl + "/test/rvs" }.ToXmlString());

            // Switched after serving the files; the constructor switches back to production before
            // the next test.
            env.Settings.SetUpdateSource("test");
            var versionInfo = CockpitUpdateInfo.GetUpdateInfo(env.Registry.InstallationType, env.Settings.UpgradeBaseUri);
            var dbInfo = DbUpdateInfoServices.GetUpdateInfo();

            Assert.Equal(VersionInfo.VersionInfoStatus.OK, versionInfo.StatusCode);
            Assert.Equal(server.BaseUrl + "/test/cockpit/Setup.msi", versionInfo.NextVersion.UpgradeUrl);
            Assert.Equal(CockpitUpdateInfo.InstallationStatus.DownloadRequired, CockpitUpdateInfo.GetInstallationStatus(versionInfo));
            // With no installed version, the action is CompleteUpdate, and the zip URL is the
            // download folder plus /RvsDb_Uhuversum.zip.
            Assert.Equal(DbUpdateInfo.DbUpdateActionEnum.CompleteUpdate, dbInfo.RequiredAction);
            Assert.Equal(server.BaseUrl + "/test/rvs/RvsDb_Uhuversum.zip", dbInfo.DownloadUrl);
            Assert.Equal(new Version(7, 3, 0), dbInfo.RemoteVersion.Version);
        }

        [Fact]
        public void UnreachableUpdateServerLeavesNothingToDownload()
        {
            // Port 1 on localhost, where the test expects no update server to answer.
            env.Settings.ProductionServer = "http://localhost:1";
            // Removes any VersionAussenstelle.xml an earlier check left in the temp folder before
            // asking; File.Delete does not throw when the file is absent.
            File.Delete(Path.Combine(Path.GetTempPath(), "VersionAussenstelle.xml"));

            var versionInfo = CockpitUpdateInfo.GetUpdateInfo(env.Registry.InstallationType, env.Settings.UpgradeBaseUri);
            var dbInfo = DbUpdateInfoServices.GetUpdateInfo();

            // A failed query yields NothingToDo rather than a download, and the database check
            // chooses NoDownload.
            Assert.Equal(VersionInfo.VersionInfoStatus.Failed, versionInfo.StatusCode);
            Assert.Equal(CockpitUpdateInfo.InstallationStatus.NothingToDo, CockpitUpdateInfo.GetInstallationStatus(versionInfo));
            Assert.Equal(DbUpdateInfo.DbDownloadStrategyEnum.NoDownload, dbInfo.DownloadStrategy);
        }

        [Fact]
        public void AboutShowsTheOfferedVersionAndSaysWhenTheServerCannotBeAsked()
        {
            Serve("cockpit/VersionAussenstelle.xml", NewCockpitVersion(server.BaseUrl + "/cockpit/Setup.msi").ToXmlString());

            // The view model is resolved while the server is reachable, and the test expects its
            // VersionInfo to hold the served version already, before IsActive is set.
            var about = env.Container.Resolve<AboutViewmodel>();
            Assert.Equal("99.0.0.0", about.VersionInfo.NextVersion.Value);
            // The installed version is read from the running program, whose version comes from its build metadata.
            var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RVSCockpit.exe");
            // ProductVersion is the three-part string 3.1.7, while the assembly version has four
            // parts, 3.1.7.0.
            Assert.Equal("3.1.7", FileVersionInfo.GetVersionInfo(program).ProductVersion);
            Assert.Equal(new Version(3, 1, 7, 0), AssemblyName.GetAssemblyName(program).Version);
            // While the server answers, the product version text contains no failure note.
            Assert.DoesNotContain("Versionsabfrage", about.Productversion);

            // The server becomes unreachable mid-test. The handlers are attached before IsActive
            // is set, so they record the changes that activation causes.
            env.Settings.ProductionServer = "http://localhost:1";
            File.Delete(Path.Combine(Path.GetTempPath(), "VersionAussenstelle.xml"));
            var changed = new List<string>();
            about.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            var activated = false;
            about.IsActiveChanged += (sender, e) => activated = true;
            // Activating queries again; the test expects Productversion to become the failure
            // text, PropertyChanged to name it, and IsActiveChanged to be raised.
            about.IsActive = true;
            Assert.Equal("Versionsabfrage nicht möglich. Fehler bei der Abfrage.", about.Productversion);
            Assert.Contains(nameof(about.Productversion), changed);
            Assert.True(activated);
        }

        [Fact]
        public void CheckForUpdatesOffersTheNewVersionForDownload()
        {
            Serve("cockpit/VersionAussenstelle.xml", NewCockpitVersion(server.BaseUrl + "/cockpit/Setup.msi").ToXmlString());
            UpdateRequiredViewmodel shown = null;
            // The Answer callback receives the popup the command shows, and the test captures it.
            // The cast throws if that popup is not an UpdateRequiredViewmodel.
            env.AnswerPopups().Answer = popup => shown = (UpdateRequiredViewmodel)popup;

            env.Container.Resolve<AppSettingsViewmodel>().ShowUpdatePopupCommand.Execute();

            Assert.Equal("99.0.0.0", shown.Version.NextVersion.Value);
            Assert.True(shown.IsDownLoadEnabled);
            // TypeDescriptor returns the converter declared for the type of Importance, which the
            // test expects to be LocalizedEnumConverter.
            Assert.IsType<LocalizedEnumConverter>(TypeDescriptor.GetConverter(shown.Importance));
        }

        [Fact]
        public void CockpitUpdateDownloadContinuesAPartialDownloadAndIsThenReadyToInstall()
        {
            // 100000 bytes of 'x'. The first 40000 go into the part file, so the download must
            // fetch the remaining 60000 bytes and append them.
            var setup = new string('x', 100000);
            var versionInfo = NewCockpitVersion(Serve("cockpit/Setup.msi", setup));
            // Set by hand, because this version info is built in the test and never went through a
            // server query.
            versionInfo.StatusCode = VersionInfo.VersionInfoStatus.OK;
            var download = env.Container.Resolve<IDownloadRvs<VersionInfo>>();
            // The download service names the target, and GetPathPartFileName derives the part file
            // from it; the statuses asserted below depend on which of the two files exists.
            var target = download.GetDownloadFilename(versionInfo);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(RestartableFileDownloadAsync.GetPathPartFileName(target), setup.Substring(0, 40000));
            // A part file without the full file gives PartDownloadPending.
            Assert.Equal(CockpitUpdateInfo.InstallationStatus.PartDownloadPending, CockpitUpdateInfo.GetInstallationStatus(versionInfo));

            download.DownloadFile(CancellationToken.None, versionInfo);

            // The finished file equals the served content, so the resumed bytes landed after the
            // first 40000. The status then becomes InstallationRequired.
            Assert.Equal(setup, File.ReadAllText(target));
            Assert.Equal(CockpitUpdateInfo.InstallationStatus.InstallationRequired, CockpitUpdateInfo.GetInstallationStatus(versionInfo));

            // A server that sends the whole file again: the progress counts it once.
            File.Delete(target);
            // Same starting point again: 40000 bytes in the part file and no target file.
            File.WriteAllText(RestartableFileDownloadAsync.GetPathPartFileName(target), setup.Substring(0, 40000));
            long total = 0;
            download.ProgressChanged += (sender, progress) => total = progress.TotalBytesToReceive;
            // The server now answers a range request with the whole file. The flag is reset in
            // finally because the server is static and shared with later tests.
            server.IgnoresRanges = true;
            try { download.DownloadFile(CancellationToken.None, versionInfo); }
            finally { server.IgnoresRanges = false; }
            Assert.Equal(setup, File.ReadAllText(target));
            // The reported total is 100000, the file's length, not 140000, which would come from
            // adding the resent body to the part already on disk.
            Assert.Equal(setup.Length, total);
        }

        [Fact]
        public void DownloadThatFailsIsNotReportedAsFinished()
        {
            var download = env.Container.Resolve<DownloadFileAsync>();
            WorkerCompletedResult completed = null;
            download.OnCompleted += (sender, result) => completed = result;

            // Missing.msi was never served, so the request has nothing to fetch.
            var state = download.Run(CancellationToken.None, new DownloadFileArgs { DownloadUrl = server.BaseUrl + "/cockpit/Missing.msi", DestinationFilename = Path.Combine(env.BasePath, "Missing.msi") }).State;

            // Both the returned result and the OnCompleted event must report Failed, not Finished.
            Assert.Equal(CompletedState.Failed, state);
            Assert.Equal(CompletedState.Failed, completed.State);
        }

        [Fact]
        public void CancelledDownloadKeepsItsPartUntilItIsRemoved()
        {
            // 3 * 1024 * 1024 = 3145728 bytes, so the download is expected to report progress
            // before it ends.
            var versionInfo = NewCockpitVersion(Serve("cockpit/Big.msi", new string('x', 3 * 1024 * 1024)));
            versionInfo.StatusCode = VersionInfo.VersionInfoStatus.OK;
            var download = env.Container.Resolve<IDownloadRvs<VersionInfo>>();
            var cancel = new CancellationTokenSource();
            // The first progress report cancels the token, so the download stops partway.
            download.ProgressChanged += (sender, progress) => cancel.Cancel();

            download.DownloadFile(cancel.Token, versionInfo);

            // After cancellation the part file remains, so the download counts as incomplete but
            // not complete.
            Assert.False(download.IsDownloadComplete(versionInfo));
            Assert.True(download.IsDownloadIncomplete(versionInfo));
            download.RemovePartialDownload(versionInfo);
            // With the part removed, nothing is on disk, and the status returns to
            // DownloadRequired.
            Assert.Equal(CockpitUpdateInfo.InstallationStatus.DownloadRequired, CockpitUpdateInfo.GetInstallationStatus(versionInfo));
        }

        [Fact]
        public void AvsExtractIsUnpackedOnlyWithItsPassword()
        {
            var avsZip = Path.Combine(env.BasePath, "avs.zip");
            File.WriteAllText(Path.Combine(env.BasePath, "gesamt.csv"), "Auszug");
            using (var zip = new ZipFile { Password = "avs-passwort" })
            {
                // The empty archive directory puts gesamt.csv at the zip's root.
                zip.AddFile(Path.Combine(env.BasePath, "gesamt.csv"), "");
                zip.Save(avsZip);
            }
            var args = new ImportFromAvsArgs { Password = "falsch", AvsFilename = avsZip, AvsTargetPath = env.Settings.AvsUnzipPath };

            // Any state except Finished is accepted for the wrong password, but nothing may be
            // unpacked.
            Assert.NotEqual(CompletedState.Finished, env.Container.Resolve<ImportFromAvs>().Run(CancellationToken.None, args).State);
            Assert.False(File.Exists(Path.Combine(env.Settings.AvsUnzipPath, "gesamt.csv")));

            args.Password = "avs-passwort";
            Assert.Equal(CompletedState.Finished, env.Container.Resolve<ImportFromAvs>().Run(CancellationToken.None, args).State);
            Assert.Equal("Auszug", File.ReadAllText(Path.Combine(env.Settings.AvsUnzipPath, "gesamt.csv")));
        }

        [Fact]
        public void DatabaseOfAnOldRvsIsTakenOver()
        {
            // An old installation folder that holds only the database file rvs.fmpur and, for now,
            // no version file.
            var old = Directory.CreateDirectory(Path.Combine(env.BasePath, "rvs-alt")).FullName;
            File.WriteAllText(Path.Combine(old, "rvs.fmpur"), "old installation");
            // A current database already exists, so the import must overwrite it.
            File.WriteAllText(env.Settings.RvsDbFullPath, "current");

            var result = env.Container.Resolve<ImportOldRVS15>().Run(CancellationToken.None, new ImportOldRVS15Arg { ImportPath = old });

            Assert.Equal(CompletedState.Finished, result.State);
            Assert.Equal("old installation", File.ReadAllText(env.Settings.RvsDbFullPath));
            // The payload is a DbUpdateInfo; after taking over a database without a version file,
            // the test expects it to say not to check for updates.
            Assert.Equal(DbUpdateInfo.DbUpdateActionEnum.DontCheckForUpdate, ((DbUpdateInfo)result.Payload).RequiredAction);

            // An imported version file is kept with the database.
            new RvsVersion(new Version(7, 1, 0)).SaveAsCsv(old);
            Assert.Equal(CompletedState.Finished, env.Container.Resolve<ImportOldRVS15>().Run(CancellationToken.None, new ImportOldRVS15Arg { ImportPath = old }).State);
            // The second import brings the version file written into the old folder along, so
            // ReadFromCsv on the RVS folder returns 7.1.0.
            Assert.Equal(new Version(7, 1, 0), RvsVersion.ReadFromCsv(env.Registry.RVSPath).Version);
        }

        /// <summary>Installed 7.2.3 with its database; the server offers 7.3.0, zipped with the password the update view model uses.</summary>
        private static DbUpdateInfo OfferDatabaseUpdate(Func<string, string> hashOf)
        {
            // Installed state: the database text "old database" and version 7.2.3 in the RVS
            // folder.
            File.WriteAllText(env.Settings.RvsDbFullPath, "old database");
            new RvsVersion(new Version(7, 2, 3)).SaveAsCsv(env.Registry.RVSPath);
            // A new GUID-named staging folder on each call, so the two tests never share staged
            // files.
            var staging = Directory.CreateDirectory(Path.Combine(env.BasePath, "staging", Guid.NewGuid().ToString("N"))).FullName;
            var db = Path.Combine(staging, "rvs.fmpur");
            File.WriteAllText(db, "new database");
            // hashOf lets each test choose the hash written into the offer, either the real one or
            // a wrong one. Going from 7.2.3 to 7.3.0 changes the minor part, and the first test
            // expects MINOR_UPDATE.
            var info = new RvsUpdateInfo(new RvsVersion(new Version(7, 3, 0))) { DownloadUrlToDb = server.BaseUrl + "/rvs", RvsFileHash = hashOf(db) };
            info.Save(Path.Combine(staging, "RvsUpdate_Uhuversum.xml"));
            // The same update info is packed into the zip and also served as the XML that the
            // update check reads.
            Serve("rvs/RvsUpdate_Uhuversum.xml", info.ToXmlString());
            // The zip holds the new database and the info file at its root. Its password must
            // equal the one DownloadAndInstall passes.
            using (var zip = new ZipFile { Password = "<update-password>" })
            {
                zip.AddFile(db, "");
                zip.AddFile(Path.Combine(staging, "RvsUpdate_Uhuversum.xml"), "");
                zip.Save(Path.Combine(server.Root, "rvs", "RvsDb_Uhuversum.zip"));
            }
            // The check runs only after the XML and the zip are in place on the server.
            return DbUpdateInfoServices.GetUpdateInfo();
        }

        private static WorkerCompletedResult DownloadAndInstall(DbUpdateInfo dbInfo)
        {
            env.Container.Resolve<IDownloadRvs<DbUpdateInfo>>().DownloadFile(CancellationToken.None, dbInfo);
            // Installation starts only from a zip that the download actually wrote to
            // FnZipDownloaded.
            Assert.True(File.Exists(dbInfo.FnZipDownloaded));
            return env.Container.Resolve<UpdateRVS15FromLocal>().Run(CancellationToken.None, new UpdateRVS15LocalArgs
            {
                UpdateZipFilename = dbInfo.FnZipDownloaded,
                Password = "<update-password>",
                DbUpdateInfo = dbInfo,
                Reychsnummer = env.Settings.Reych.Reychsnummer
            });
        }

        [Fact]
        public void DatabaseUpdateIsDownloadedCheckedAndInstalled()
        {
            // The offer carries the hash that the program's own FileHash worker computes for the
            // staged database, read from its Payload as a string.
            var dbInfo = OfferDatabaseUpdate(db => (string)env.Container.Resolve<FileHash>().Run(CancellationToken.None, new FileHashArg { FileToHash = db }).Payload);
            Assert.Equal(DbUpdateInfo.DbUpdateActionEnum.MINOR_UPDATE, dbInfo.RequiredAction);
            Assert.Equal(RvsUpdate.UpdateStrategy.ProgramLocalUpdateOnly, dbInfo.RemoteVersion.RvsUpdateStrategy);

            var result = DownloadAndInstall(dbInfo);

            Assert.Equal(CompletedState.Finished, result.State);
            // The new database replaces the old one, which the test expects to find at
            // RvsAltFullPath, and the version file then reads 7.3.0.
            Assert.Equal("new database", File.ReadAllText(env.Settings.RvsDbFullPath));
            var empty = Path.Combine(env.BasePath, "empty.fmpur");
            // An empty file must hash without failing.
            File.WriteAllText(empty, "");
            Assert.Equal(CompletedState.Finished, env.Container.Resolve<FileHash>().Run(CancellationToken.None, new FileHashArg { FileToHash = empty }).State);
            Assert.Equal("old database", File.ReadAllText(env.Settings.RvsAltFullPath));
            Assert.Equal(new Version(7, 3, 0), RvsUpdate.ReadFromCsv(env.Registry.RVSPath).Version);
        }

        [Fact]
        public void DatabaseUpdateWithWrongHashIsRefused()
        {
            // A hash that cannot match. The download still succeeds, since DownloadAndInstall
            // asserts that the zip exists, but installation is refused and the old database stays.
            var dbInfo = OfferDatabaseUpdate(db => "not the hash");

            var result = DownloadAndInstall(dbInfo);

            Assert.Equal(CompletedState.Failed, result.State);
            Assert.Equal("old database", File.ReadAllText(env.Settings.RvsDbFullPath));
        }
    }
}
