using RVSCockpit.DAL.BackupRestore;
using RVSCockpit.DAL.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading;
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
            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            var target = Directory.CreateDirectory(Path.Combine(env.BasePath, "usb")).FullName;

            var result = new Backup().Run(CancellationToken.None, new BackupArg { PathToBackup = target, Comment = "Test" });

            Assert.Equal(CompletedState.Finished, result.State);
            var zip = Directory.GetFiles(target, "rvs-*.zip").Single();
            Assert.NotNull(env.Settings.LastBackup);
            Assert.Equal(Restore.ResultCode.OK, Restore.ValidateRestore(zip));

            File.WriteAllText(env.Settings.RvsDbFullPath, "changed");
            Assert.Equal(CompletedState.Finished, new Restore().Run(CancellationToken.None, new RestoreArg { BackupFilename = zip }).State);
            Assert.Equal("database", File.ReadAllText(env.Settings.RvsDbFullPath));

            env.Settings.Reych.MyInstance.InstanceGuid = Guid.NewGuid();
            Assert.Equal(Restore.ResultCode.GuidMismatch, Restore.ValidateRestore(zip));
        }

        [Fact]
        public void BackupWithoutDatabaseFailsAndWritesNothing()
        {
            var env = new TestEnvironment();
            var target = Directory.CreateDirectory(Path.Combine(env.BasePath, "usb")).FullName;

            var result = new Backup().Run(CancellationToken.None, new BackupArg { PathToBackup = target });

            Assert.Equal(CompletedState.Failed, result.State);
            Assert.Empty(Directory.GetFiles(target));
            Assert.Null(env.Settings.LastBackup);
        }
    }
}
