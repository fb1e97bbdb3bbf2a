/*
 * Tests for the launch screen's start command and the file copy worker, each built from a fresh
 * test environment. The start command is judged by the last message it publishes on
 * SetMessageEvent. The copy tests cancel from inside the progress handler, or feed a missing
 * source, and check that every destination keeps the content it had before.
 */
using Infrastructure.Events;
using LogServices;
using Prism.Events;
using RVSCockpit.DAL.Services;
using RVSCockpit.ViewModels.LaunchRVS;
using System.IO;
using System.Threading;
using System.Windows.Input;
using Unity;
using Xunit;

namespace RVSCockpit.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void StartOfRvsIsRefusedWithoutItsDatabaseOrProgram()
        {
            var env = new TestEnvironment();
            // Only the alternate database exists here, so the first refusal is about the missing
            // databases.
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            string message = null;
            // The handler keeps only the latest message, so each assertion reads what the call
            // just before it published.
            env.Container.Resolve<IEventAggregator>().GetEvent<SetMessageEvent>().Subscribe(m => message = m.Message);
            ICommand start = env.Container.Resolve<LaunchRVSViewmodel>().StartRVSCommand;

            start.Execute("RVS15");
            Assert.Equal("RVS Datenbanken fehlen. RVS17 kann nicht gestartet werden.", message);

            // With both database files present the check moves on to the program, and no program
            // file is written anywhere in the environment.
            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            start.Execute("RVS15");
            Assert.Equal("RVS nicht gefunden und kann daher nicht gestartet werden.", message);

            // CanExecute has a side effect here: refusing the "Demo" argument also publishes a
            // message.
            Assert.False(start.CanExecute("Demo"));
            Assert.Equal("Programmfehler.", message);
        }

        [Fact]
        public void CopyCancelledWhileRunningPutsTheEarlierFileBack()
        {
            var env = new TestEnvironment();
            var source = Path.Combine(env.BasePath, "big.fmpur");
            // The test relies on progress being reported before this file is fully copied, so that
            // the cancel from the handler lands mid-copy.
            File.WriteAllBytes(source, new byte[3 * 1024 * 1024]);
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            var cancel = new CancellationTokenSource();
            var copy = env.Container.Resolve<FileCopy>();
            // The cancel is raised from within the progress event, so the run sees the token
            // cancelled while it is still copying.
            copy.OnProgressChanged += (sender, progress) => cancel.Cancel();

            var result = copy.Run(cancel.Token, new FileCopyList { new FileCopyArg(source, env.Settings.RvsAltFullPath) });

            Assert.Equal(CompletedState.Cancelled, result.State);
            // After the cancel, the destination must still hold its earlier content, not a partial
            // copy.
            Assert.Equal("previous database", File.ReadAllText(env.Settings.RvsAltFullPath));
            // Disposing a second time must not throw.
            copy.Dispose();
            copy.Dispose();
        }

        [Fact]
        public void CopyStoppedEarlyLeavesEveryFileOfTheListAsItWas()
        {
            var env = new TestEnvironment();
            var source = Path.Combine(env.BasePath, "big.fmpur");
            File.WriteAllBytes(source, new byte[3 * 1024 * 1024]);
            var kept = Path.Combine(env.BasePath, "kept.fmpur");
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            var cancel = new CancellationTokenSource();
            var copy = env.Container.Resolve<FileCopy>();
            copy.OnProgressChanged += (sender, progress) => cancel.Cancel();

            // A cancel during the first file leaves the second untouched, and the unfinished copy of a kept source goes too.
            var result = copy.Run(cancel.Token, new FileCopyList { new FileCopyArg(source, kept, true, true), new FileCopyArg(source, env.Settings.RvsDbFullPath) });
            Assert.Equal(CompletedState.Cancelled, result.State);
            // No file of the kept source's copy is left at its destination.
            Assert.False(File.Exists(kept));
            Assert.Equal("database", File.ReadAllText(env.Settings.RvsDbFullPath));
            // No ".temp" file is left beside the untouched second destination.
            Assert.False(File.Exists(env.Settings.RvsDbFullPath + ".temp"));

            // A missing second source fails the copy and puts the first destination back.
            result = env.Container.Resolve<FileCopy>().Run(CancellationToken.None, new FileCopyList { new FileCopyArg(source, env.Settings.RvsAltFullPath), new FileCopyArg(Path.Combine(env.BasePath, "missing.fmpur"), env.Settings.RvsDbFullPath, false) });
            Assert.Equal(CompletedState.Failed, result.State);
            Assert.Equal("previous database", File.ReadAllText(env.Settings.RvsAltFullPath));
            Assert.Equal("database", File.ReadAllText(env.Settings.RvsDbFullPath));
            // The first destination is rolled back and leaves no ".temp" file behind.
            Assert.False(File.Exists(env.Settings.RvsAltFullPath + ".temp"));
        }
    }
}
