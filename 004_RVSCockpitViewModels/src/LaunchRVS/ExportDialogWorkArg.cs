/*
 * Holds the argument for a progress task: a file name, Rittername, and two GUIDs named as the
 * expected source and target. The class has no logic.
 */
namespace RVSCockpit.ViewModels.LaunchRVS
{
    using RVSCockpit.DAL.Services;
    using System;

    /// <summary>
    /// Argumente die der ProgressDialog benötigt um die RVS von einem DB-Server zu holen
    /// </summary>
    public class ExportDialogWorkArg : IWorkArg
    {
        public string FileName { get; set; }
        public string Rittername { get; set; }
        public Guid ExpectedSourceGuid { get; set; }
        public Guid ExpectedTargetGuid { get; set; }

    }
}
