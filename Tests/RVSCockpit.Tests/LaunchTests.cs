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
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            string message = null;
            env.Container.Resolve<IEventAggregator>().GetEvent<SetMessageEvent>().Subscribe(m => message = m.Message);
            ICommand start = env.Container.Resolve<LaunchRVSViewmodel>().StartRVSCommand;

            start.Execute("RVS15");
            Assert.Equal("RVS Datenbanken fehlen. RVS17 kann nicht gestartet werden.", message);

            File.WriteAllText(env.Settings.RvsDbFullPath, "database");
            start.Execute("RVS15");
            Assert.Equal("RVS nicht gefunden und kann daher nicht gestartet werden.", message);

            Assert.False(start.CanExecute("Demo"));
            Assert.Equal("Programmfehler.", message);
        }

        [Fact]
        public void CopyCancelledWhileRunningPutsTheEarlierFileBack()
        {
            var env = new TestEnvironment();
            var source = Path.Combine(env.BasePath, "big.fmpur");
            File.WriteAllBytes(source, new byte[3 * 1024 * 1024]);
            File.WriteAllText(env.Settings.RvsAltFullPath, "previous database");
            var cancel = new CancellationTokenSource();
            var copy = env.Container.Resolve<FileCopy>();
            copy.OnProgressChanged += (sender, progress) => cancel.Cancel();

            var result = copy.Run(cancel.Token, new FileCopyList { new FileCopyArg(source, env.Settings.RvsAltFullPath) });

            Assert.Equal(CompletedState.Cancelled, result.State);
            Assert.Equal("previous database", File.ReadAllText(env.Settings.RvsAltFullPath));
        }
    }
}
