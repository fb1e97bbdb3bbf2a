/*
 * Drives the satellites screens of two separate environments, a central and a branch, through
 * set-up, binding and registration, with token and binding files on disk carrying data between
 * them. The test then deletes the registered branch at the central. Each environment has its own
 * container, and static lookups go through the service locator, so the environment being acted on
 * must be activated before its commands run. Popups are answered through PopupAnswer.Answer, and
 * file dialogs by paths queued in the order the commands open them.
 */
using LogServices;
using RVSCockpit.ViewModels.Settings;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using Xunit;

namespace RVSCockpit.Tests
{
    public class SatelliteTests
    {
        private static (ManageSatelliteViewmodel, PopupAnswer) Open(TestEnvironment env)
        {
            // Activation comes before resolving, so lookups made while the view model is built see
            // this environment.
            env.Activate();
            var answer = env.AnswerPopups();
            return (env.Container.Resolve<ManageSatelliteViewmodel>(), answer);
        }

        /// <summary>
        /// Sets up both installations, writes the central's registration, binds the branch to it and
        /// registers the branch at the central, each through the satellites screen's own commands.
        /// </summary>
        internal static (ManageSatelliteViewmodel, PopupAnswer) SetUpAndBind(TestEnvironment central, TestEnvironment branch)
        {
            var tokenFile = Path.Combine(central.BasePath, "Zentrale.rvsZentrale");
            var bindFile = Path.Combine(branch.BasePath, "PC2.rvsBind");

            var (atCentral, centralDialogs) = Open(central);
            // The set-up popup gets the central's reych number, name and person before it is
            // saved.
            centralDialogs.Answer = popup =>
            {
                var setup = (InstallTypePopUpViewmodel)popup;
                setup.Reychsnummer = 7;
                setup.ReychsName = "Nordreych";
                setup.SassenName = "Rt Zentrale";
                setup.SaveCommand.Execute();
            };
            atCentral.SetupCommand.Execute();
            // This answers the save dialog of the export, which writes the central's token file.
            centralDialogs.PickedFiles.Enqueue(tokenFile);
            atCentral.ExportRVSInstanceCommand.Execute();

            var (atBranch, branchDialogs) = Open(branch);
            // The branch saves its set-up popup with the values the popup already holds.
            branchDialogs.Answer = popup => ((InstallTypePopUpViewmodel)popup).SaveCommand.Execute();
            atBranch.SetupCommand.Execute();
            // A bind whose binding file is not saved leaves the branch free to bind with the same file.
            branchDialogs.PickedFiles.Enqueue(tokenFile);
            // The null answers the bind's second dialog, the save of the binding file, as
            // cancelled.
            branchDialogs.PickedFiles.Enqueue(null);
            atBranch.BindToZentraleCommand.Execute();
            branchDialogs.PickedFiles.Enqueue(tokenFile);
            branchDialogs.PickedFiles.Enqueue(bindFile);
            atBranch.BindToZentraleCommand.Execute();

            // Opening the branch made its container the locator's, so the central must be
            // activated again.
            central.Activate();
            centralDialogs.PickedFiles.Enqueue(bindFile);
            // The central registers the branch from the binding file that the branch saved.
            atCentral.RegisterRVSZentraleCommand.Execute();
            return (atCentral, centralDialogs);
        }

        [Fact]
        public void CentralIsSetUpBranchBindsToItIsRegisteredThereAndDeleted()
        {
            var central = new TestEnvironment(InstallationTypeEnum.ZentraleRVS);
            var branch = new TestEnvironment(InstallationTypeEnum.SatRvs);

            var (atCentral, centralDialogs) = SetUpAndBind(central, branch);
            Assert.Equal("Nordreych", branch.Settings.Reych.Reychsname);
            Assert.Equal(central.Settings.Reych.ReychsGuid, branch.Settings.Reych.ReychsGuid);
            var row = Assert.Single(atCentral.RVSInstances);
            Assert.Equal(branch.Settings.Reych.MyInstance.InstanceGuid, row.InstanceGuid);
            Assert.True(central.Settings.DoIHaveDbOwnership());
            var changed = new List<string>();
            atCentral.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // A settings save must make the screen re-raise RVSInstances.
            central.Settings.Save();
            Assert.Contains(nameof(atCentral.RVSInstances), changed);

            // The delete confirmation is a message popup, answered with OK.
            centralDialogs.Answer = popup => ((RVSCockpit.ViewModels.PopupOverlay.MessagePopupViewmodel)popup).OKCommand.Execute();
            ((System.Windows.Input.ICommand)atCentral.DeleteCommand).Execute(row);

            Assert.Empty(atCentral.RVSInstances);
            // A fresh settings manager over the same registry reads the stored reych, so the
            // deletion must have been persisted, not only held in memory.
            Assert.Empty(new SettingsService.SettingsManager(central.Registry).Reych.RVSInstances);
        }
    }
}
