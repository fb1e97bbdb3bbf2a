/*
 * Runs the database hand-over between two TestEnvironments that xUnit builds afresh for each test:
 * a central installation and a branch office. Each starts with its own database text, so a test
 * can tell whose content ends up where. Export and Import run the workers directly, while TakeOver
 * goes through the start screen and the import dialog, answered in code. Ownership is checked with
 * DoIHaveDbOwnership after each step, and every step for one side begins with that side's
 * Activate. The remaining tests cover the dialogs' password rules, wrong passwords, a reset of the
 * hand-over and an archive that is not a hand-over.
 */
using Infrastructure.DialogServices;
using Infrastructure.Events;
using LogServices;
using Prism.Events;
using RVSCockpit.DAL.ImportExportDAL;
using RVSCockpit.DAL.Services;
using RVSCockpit.ViewModels.LaunchRVS;
using RVSCockpit.ViewModels.ModalDialogs;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Unity;
using Xunit;

namespace RVSCockpit.Tests
{
    /// <summary>
    /// Hand-over from the central installation to a branch office, take-over there and back, with
    /// both set up and joined through the satellites screen, through the start screen's commands and
    /// the workers with the arguments those commands give them.
    /// </summary>
    public class HandOverTests
    {
        private readonly TestEnvironment central = new TestEnvironment(InstallationTypeEnum.ZentraleRVS);
        private readonly TestEnvironment branch = new TestEnvironment(InstallationTypeEnum.Aussenstelle);
        /// <summary>
        /// The exchange archive lives under the central side's folder and is used by both sides.
        /// </summary>
        private readonly string zip;

        public HandOverTests()
        {
            zip = Path.Combine(central.BasePath, "handover", "rvs.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            // The two database texts differ, so the asserts can tell which side's content a file
            // holds.
            File.WriteAllText(central.Settings.RvsDbFullPath, "central database");
            File.WriteAllText(branch.Settings.RvsDbFullPath, "branch database");
            SatelliteTests.SetUpAndBind(central, branch);
        }

        /// <summary>
        /// Exports with the password "geheim123" and the comment "Weitergabe" to the other side's
        /// own instance. Later tests expect exactly these values back from the archive.
        /// </summary>
        private WorkerCompletedResult Export(TestEnvironment from, TestEnvironment to)
        {
            from.Activate();
            return from.Container.Resolve<ExportRVS15>().Run(CancellationToken.None, new ExportRVS15Args
            {
                Password = "geheim123",
                Comment = "Weitergabe",
                DestinationFileName = zip,
                DestinationInstance = to.Settings.Reych.MyInstance
            });
        }

        /// <summary>
        /// Runs the branch's import worker directly on the shared archive, with central named as
        /// source and without the start screen.
        /// </summary>
        private WorkerCompletedResult Import(string password)
        {
            branch.Activate();
            return branch.Container.Resolve<ImportRVS15>().Run(CancellationToken.None, new ImportRVS15Arg
            {
                Password = password,
                ImportZipFilename = zip,
                SourceInstance = central.Settings.Reych.MyInstance
            });
        }

        /// <summary>
        /// Takes over a package through the start screen. The next file dialog answers with file,
        /// and the import dialog picks it, enters the password and confirms. The take-over command
        /// then runs the import, with the progress view registered under "ModalProgessView".
        /// </summary>
        private static void TakeOver(TestEnvironment at, string file, string password)
        {
            at.Activate();
            at.AnswerPopups().PickedFiles.Enqueue(file);
            at.Container.RegisterInstance<IModalDialogView<ImportDialogViewmodel, ImportDialogResult>>(new ModalDialogAnswer<ImportDialogViewmodel, ImportDialogResult>(dialog =>
            {
                dialog.FileSelectCommand.Execute();
                dialog.Password = password;
                dialog.OkCommand.Execute();
            }));
            at.Container.RegisterInstance<IModalProgessWorkerView>("ModalProgessView", new ProgressRunsToTheEnd());
            var launch = at.Container.Resolve<LaunchRVSViewmodel>();
            Assert.True(launch.IsUebernahmeEnabled);

            launch.ImportCommand.Execute();
        }

        [Fact]
        public void HandedOverDatabaseIsTakenOverWithItsPasswordAndHandedBack()
        {
            // After the export, central no longer holds the database. The export id in the
            // archive, read with the password, names the branch as target.
            Assert.Equal(CompletedState.Finished, Export(central, branch).State);
            Assert.False(central.Settings.DoIHaveDbOwnership());
            Assert.Equal(branch.Settings.Reych.MyInstance.InstanceGuid, ImportRVS15.ExtractExportIdFromZip(zip, "geheim123").ExportTargetGuid);

            TakeOver(branch, zip, "geheim123");

            // The branch now holds central's database text and owns it.
            Assert.Equal("central database", File.ReadAllText(branch.Settings.RvsDbFullPath));
            Assert.True(branch.Settings.DoIHaveDbOwnership());

            // A new text marks the branch's work, so the hand-back can be seen at central.
            File.WriteAllText(branch.Settings.RvsDbFullPath, "worked on at the branch");
            var back = Path.Combine(branch.BasePath, "RVS-7.fmExport");
            branch.AnswerPopups().PickedFiles.Enqueue(back);
            // The export dialog's answer picks the file, sets the comment and the password twice,
            // and confirms.
            branch.Container.RegisterInstance<IModalDialogView<ExportDialogViewmodel, ExportDialogResult>>(new ModalDialogAnswer<ExportDialogViewmodel, ExportDialogResult>(dialog =>
            {
                dialog.FileSelectCommand.Execute();
                dialog.Comment = "Rückgabe";
                dialog.Password = "zurueck123";
                dialog.Password2 = "zurueck123";
                dialog.OkCommand.Execute();
            }));
            // The row passed to the command is central's, found in the branch's instance list by
            // central's ReychsGuid.
            var atBranch = branch.Container.Resolve<LaunchRVSViewmodel>();
            // The command ends by opening the package's folder in the shell, which Mono can't; the
            // task of the command's own Execute carries that failure, and the hand-back is judged
            // by its outcome.
            typeof(RelayCommandBase).GetMethod("Execute", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(atBranch.Export2AussenstelleCommand, new object[] { atBranch.RVSInstanceList.Single(row => row.InstanceGuid == central.Settings.Reych.ReychsGuid) });
            // Handing back ends the branch's ownership.
            Assert.False(branch.Settings.DoIHaveDbOwnership());

            // Central takes the package back with the hand-back password and gets the branch's
            // text and ownership.
            TakeOver(central, back, "zurueck123");

            Assert.Equal("worked on at the branch", File.ReadAllText(central.Settings.RvsDbFullPath));
            Assert.True(central.Settings.DoIHaveDbOwnership());
        }

        [Fact]
        public void ExportDialogAsksForALongRepeatedPasswordAndOffersItAgainOnceSaved()
        {
            central.Activate();
            var dialog = central.Container.Resolve<ExportDialogViewmodel>();
            ExportDialogResult result = null;
            dialog.CloseWindow = r => result = r;
            dialog.RVSInstance = new RVSInstanceViewmodel(branch.Settings.Reych.MyInstance);
            dialog.PathToExportedRvs = zip;
            dialog.Comment = "Weitergabe";

            // A four-letter password keeps OK disabled, and so does a repeat that differs.
            dialog.Password = "kurz";
            Assert.False(dialog.IsOkButtonEnabled);
            dialog.Password = "geheim123";
            dialog.Password2 = "geheim321";
            Assert.False(dialog.IsOkButtonEnabled);
            // Revealing the password enables OK even though the repeat still differs.
            dialog.RevealPasswordCommand.Execute();
            Assert.True(dialog.IsOkButtonEnabled);
            dialog.SavePassword = true;
            dialog.OkCommand.Execute();

            // The dialog only returns its values. Running the export with SavePassword set stores
            // the password, and a new dialog for the same instance offers it again with
            // SavePassword ticked.
            Assert.Equal(CompletedState.Commit, result.Result);
            central.Container.Resolve<ExportRVS15>().Run(CancellationToken.None, new ExportRVS15Args
            {
                Password = result.Password,
                Comment = result.Comment,
                DestinationFileName = result.DestinationFileName,
                DestinationInstance = branch.Settings.Reych.MyInstance,
                SavePassword = result.SavePassword
            });
            var again = central.Container.Resolve<ExportDialogViewmodel>();
            again.RVSInstance = new RVSInstanceViewmodel(branch.Settings.Reych.MyInstance);
            Assert.Equal("geheim123", again.Password);
            Assert.True(again.SavePassword);
        }

        [Fact]
        public void ImportDialogRefusesAWrongPasswordAndHandsOnTheRightOne()
        {
            Export(central, branch);
            branch.Activate();
            branch.AnswerPopups().PickedFiles.Enqueue(zip);
            var dialog = branch.Container.Resolve<ImportDialogViewmodel>();
            ImportDialogResult result = null;
            dialog.CloseWindow = r => result = r;

            // Selecting the package reads its comment, "Weitergabe" from Export, before any
            // password is given.
            dialog.FileSelectCommand.Execute();
            Assert.Equal("Weitergabe", dialog.Comment);
            dialog.Password = "falsch123";
            // A wrong password keeps the dialog open with no result, shows the read error, clears
            // the password and disables OK.
            dialog.OkCommand.Execute();
            Assert.Null(result);
            Assert.Equal("Fehler beim Lesen des ImportPakets: : Password falsch", dialog.Message.Message);
            Assert.Equal("", dialog.Password);
            Assert.False(dialog.IsOkButtonEnabled);

            dialog.Password = "geheim123";
            // With the right password the dialog closes with Commit and the chosen file.
            dialog.OkCommand.Execute();
            Assert.Equal(CompletedState.Commit, result.Result);
            Assert.Equal(zip, result.FileName);
        }

        [Fact]
        public void TakeOverWithWrongPasswordKeepsTheBranchDatabase()
        {
            Export(central, branch);

            // With a wrong password no export id can be read and the import does not finish; the
            // branch keeps its own text and gets no ownership.
            Assert.Null(ImportRVS15.ExtractExportIdFromZip(zip, "falsch"));
            Assert.NotEqual(CompletedState.Finished, Import("falsch").State);

            Assert.Equal("branch database", File.ReadAllText(branch.Settings.RvsDbFullPath));
            Assert.False(branch.Settings.DoIHaveDbOwnership());
        }

        [Fact]
        public void BranchThatNeverTookOverResetsTheHandOverAndHoldsTheDatabase()
        {
            branch.Activate();
            branch.AnswerPopups();
            // A branch that has not taken over offers the reset.
            var launch = branch.Container.Resolve<LaunchRVSViewmodel>();
            string message = null;
            branch.Container.Resolve<IEventAggregator>().GetEvent<SetMessageEvent>().Subscribe(m => message = m.Message);
            Assert.True(launch.IsDbExportResetEnabled);

            // Execute returns a task, and Wait holds the test until the reset is done. The reset
            // gives the branch ownership and publishes its message on SetMessageEvent.
            launch.ResetExportCommand.Execute().Wait();

            Assert.True(branch.Settings.DoIHaveDbOwnership());
            Assert.Equal("Weitergabe an Nordreych zurückgesetzt.", message);
        }

        [Fact]
        public void HolderMissingFromTheListStopsNeitherAResetNorATakeOver()
        {
            Export(central, branch);
            // An owner Guid that matches no known instance stops neither the reset nor, with a
            // second unknown Guid, the take-over.
            branch.Settings.CurrentDbOwnerGuid = Guid.NewGuid();
            branch.Activate();
            branch.AnswerPopups();
            var launch = branch.Container.Resolve<LaunchRVSViewmodel>();

            launch.ResetExportCommand.Execute().Wait();
            Assert.True(branch.Settings.DoIHaveDbOwnership());

            branch.Settings.CurrentDbOwnerGuid = Guid.NewGuid();
            TakeOver(branch, zip, "geheim123");
            Assert.Equal("central database", File.ReadAllText(branch.Settings.RvsDbFullPath));
        }

        [Fact]
        public void ArchiveThatIsNoHandOverIsRefused()
        {
            // This is a valid zip that holds only a text file at its root.
            var other = Path.Combine(branch.BasePath, "other.zip");
            File.WriteAllText(Path.Combine(branch.BasePath, "readme.txt"), "no database");
            using (var archive = new Ionic.Zip.ZipFile())
            {
                archive.AddFile(Path.Combine(branch.BasePath, "readme.txt"), "");
                archive.Save(other);
            }
            branch.Activate();
            // No export id is found, the import fails with its unpack message, and the branch
            // database is untouched.
            Assert.Null(ImportRVS15.ExtractExportIdFromZip(other, "geheim123"));
            var result = branch.Container.Resolve<ImportRVS15>().Run(CancellationToken.None, new ImportRVS15Arg { Password = "geheim123", ImportZipFilename = other });
            Assert.Equal(CompletedState.Failed, result.State);
            Assert.Equal("Entpacken fehlgeschlagen. Weitere Info im Log", result.FinishMessage);
            Assert.Equal("branch database", File.ReadAllText(branch.Settings.RvsDbFullPath));

            // Picking a file that is not an archive in the import dialog gives an error message.
            branch.AnswerPopups().PickedFiles.Enqueue(Path.Combine(branch.BasePath, "readme.txt"));
            var dialog = branch.Container.Resolve<ImportDialogViewmodel>();
            dialog.FileSelectCommand.Execute();
            Assert.Equal(InfoTypes.Error, dialog.Message.Type);
        }
    }
}
