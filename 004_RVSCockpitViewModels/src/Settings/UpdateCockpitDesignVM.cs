/*
 * Design-time subclass of UpdateCockpitViewmodel that shows a download in progress, version data
 * parsed from an XML resource with the installed version forced to 2.0.0, internet marked
 * available and a corrupt partial download. Only the parameterless base constructor runs, so no
 * services are connected.
 */
using RVSCockpit.Models.CockpitVersion;
using RVSCockpit.ViewModels.Services;
using System.Xml;

using SettingsService.Interfaces;
using LogServices;
using Prism.Events;
using RVSCockpit.DAL.WebServices;
using RVSCockpit.DAL.Events;
using System;
using Infrastructure.DialogServices;
using Infrastructure.DialogServices.MessageBox;
using Infrastructure.Events;
using Infrastructure.FileServices;
using Infrastructure.Services;
using Infrastructure.Constants;
using RVSCockpit.ViewModels.Properties;

namespace RVSCockpit.ViewModels.Settings
{
    public class UpdateCockpitDesignVM : UpdateCockpitViewmodel
    {
        public UpdateCockpitDesignVM() : base()
        {
            DownloadVm = new DownloadViewModel()
            {
                IsProgressVisible = true,
                Prozent = "25,15%",
                RemainingTime = "ca. 14,34 Sec",
                Speed = "14,5MB/Sec",
                IsIndeterminate = true,
            };
            Version = this.GetDemoData();
            // Version is assigned first because the notifications raised by this setter cover
            // properties that read it.
            IsInternetAvailable = true;
            InstallStatus = CockpitUpdateInfo.InstallationStatus.PartialDownloadCorrupt;
        }
        /// <summary>
        /// LoadXml throws XmlException if the resource text is not well-formed XML.
        /// </summary>
        protected VersionInfo GetDemoData()
        {
            XmlDocument xVersInfo = new XmlDocument();
            string sXmlData = Resources.Version_ReychsPC;
            xVersInfo.LoadXml(sXmlData);
            VersionInfo Result = VersionInfo.ToDocument(xVersInfo);
            Result.InstalledVersion = "2.0.0";
            return Result;
        }

    }
}
