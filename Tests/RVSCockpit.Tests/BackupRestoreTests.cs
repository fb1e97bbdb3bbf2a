/*
 * Tests the backup and restore workers and the backup screen against a TestEnvironment's files. A
 * backup needs both the database and the previous database; it then leaves one rvs-*.zip in the
 * target folder and sets LastBackup. The archive validates only while the installation's instance
 * Guid is unchanged. A failed backup leaves the target empty, keeps LastBackup null and leaves
 * other files alone, and a failed zip puts an earlier archive back. The screen tests drive its
 * commands and check the list, sorting, deletion and the cleared comment.
 */
using RVSCockpit.DAL.BackupRestore;
using RVSCockpit.DAL.Services;
using RVSCockpit.ViewModels.RVSBackup;
using RVSCockpit.ViewModels.ModalDialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RVSCockpit.Tests
{
    public class BackupRestoreTests
    {
        [Fact]
        public void BackupIsRestoredOnlyIntoTheInstallationThatMadeIt()
        {
            var env = new TestEnvironment();
            // The backup takes both files; the second test shows it failing when either one is
            // missing.
            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            var target = Directory.CreateDirectory(Path.Combine(env.BasePath, "usb")).FullName;

            var result = new Backup().Run(CancellationToken.None, new BackupArg { PathToBackup = target, Comment = "Test" });

            Assert.Equal(CompletedState.Finished, result.State);
            // Single also checks that exactly one archive was written.
            var zip = Directory.GetFiles(target, "rvs-*.zip").Single();
            Assert.NotNull(env.Settings.LastBackup);
            Assert.Equal(Restore.ResultCode.OK, Restore.ValidateRestore(zip));

            // Changing the database after the backup lets the restore show that it puts the saved
            // content back.
            File.WriteAllText(env.Settings.RvsDbFullPath, "changed");
            Assert.Equal(CompletedState.Finished, new Restore().Run(CancellationToken.None, new RestoreArg { BackupFilename = zip }).State);
            Assert.Equal("database", File.ReadAllText(env.Settings.RvsDbFullPath));

            // Giving this installation a new instance Guid makes the same archive fail validation,
            // as it now belongs to another installation.
            env.Settings.Reych.MyInstance.InstanceGuid = Guid.NewGuid();
            Assert.Equal(Restore.ResultCode.GuidMismatch, Restore.ValidateRestore(zip));
        }

        [Fact]
        public void BackupWithoutDatabaseFailsAndWritesNothing()
        {
            var env = new TestEnvironment();
            var target = Directory.CreateDirectory(Path.Combine(env.BasePath, "usb")).FullName;

            var result = new Backup().Run(CancellationToken.None, new BackupArg { PathToBackup = target });

            // With no database the backup fails before writing: the target stays empty and
            // LastBackup is not set.
            Assert.Equal(CompletedState.Failed, result.State);
            Assert.Empty(Directory.GetFiles(target));
            Assert.Null(env.Settings.LastBackup);

            // Without the previous database the zip step fails: only the backup's own files go.
            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            // The file sits in the cockpit's shared temp folder, which the failed backup is
            // expected to leave as it is.
            var unrelated = Path.Combine(LogServices.RegistryService.GetTempPath(), "unrelated.txt");
            File.WriteAllText(unrelated, "kept");
            result = new Backup().Run(CancellationToken.None, new BackupArg { PathToBackup = target });
            Assert.Equal(CompletedState.Failed, result.State);
            Assert.True(File.Exists(unrelated));
            Assert.Empty(Directory.GetFiles(target));

            // A failed zip puts an earlier archive of the same name back.
            var archive = Path.Combine(env.BasePath, "out.zip");
            File.WriteAllText(archive, "earlier archive");
            // RvsAltFullPath was never written in this test, so the zip fails, and the earlier
            // content has to be back afterwards.
            result = new ZipWrapper().Run(CancellationToken.None, new ZipArgs { ZipFilename = archive, FilesToZip = Files4Zip.Create(env.Settings.RvsAltFullPath) });
            Assert.Equal(CompletedState.Failed, result.State);
            Assert.Equal("earlier archive", File.ReadAllText(archive));
        }

        [Fact]
        public void BackupFromTheScreenClearsItsCommentOnTheScreen()
        {
            var env = new TestEnvironment();
            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            env.Settings.PathToBackup = Directory.CreateDirectory(Path.Combine(env.BasePath, "usb")).FullName;
            // The progress view is registered under the name "ModalProgessView"; the assertions
            // after Execute need the backup to be finished by then.
            env.Container.RegisterInstance<IModalProgessWorkerView>("ModalProgessView", new ProgressRunsToTheEnd());
            var screen = env.Container.Resolve<BackupRestoreViewmodel>();
            screen.Comment = "vor dem Update";
            var changed = new List<string>();
            // Records every property the screen reports as changed during the backup.
            screen.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            screen.DoBackupCommand.Execute();

            // One backup is listed, and Comment is reset to an empty string with a change notice,
            // so a bound field clears.
            Assert.Single(screen.BackupItemList);
            Assert.Equal("", screen.Comment);
            Assert.Contains(nameof(screen.Comment), changed);
        }
    
        [Fact]
        public void BackupListIsSortedByNameAndABackupIsDeleted()
        {
            var env = new TestEnvironment();
            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            var target = Directory.CreateDirectory(Path.Combine(env.BasePath, "usb")).FullName;
            new Backup().Run(CancellationToken.None, new BackupArg { PathToBackup = target });
            var first = Path.GetFileName(Directory.GetFiles(target).Single());
            // A copy whose name carries the year 2000 gives a second entry with the same content.
            File.Copy(Path.Combine(target, first), Path.Combine(target, "rvs-20000101000000.zip"));
            env.Settings.PathToBackup = target;
            var screen = env.Container.Resolve<BackupRestoreViewmodel>();
            // The screen opens with the new backup ahead of the copy.
            Assert.Equal(new[] { first, "rvs-20000101000000.zip" }, screen.BackupItemList.Select(b => b.Filename));

            ((ICommand)screen.SortCommand).Execute(screen.SortName);
            // Sorting by name puts the 2000 copy first.
            Assert.Equal("rvs-20000101000000.zip", screen.BackupItemList.First().Filename);

            ((ICommand)screen.DeleteCommand).Execute(screen.BackupItemList.First());
            // Deleting removes the entry from the list and the file from the folder.
            Assert.Equal(first, Assert.Single(screen.BackupItemList).Filename);
            Assert.False(File.Exists(Path.Combine(target, "rvs-20000101000000.zip")));
        }
    }
}
