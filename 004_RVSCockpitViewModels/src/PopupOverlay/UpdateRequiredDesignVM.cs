/*
 * Builds a design-time update view model from version XML stored in the project resources. The XML
 * is parsed with XmlDocument and converted to a VersionInfo. The next version is then marked as a
 * required update, so the designer shows the mandatory case.
 */
using System.Xml;
using Infrastructure.Constants;
using Infrastructure.DialogServices;
using Infrastructure.Events;
using Infrastructure.FrameworkDialogs;
using LogServices;
using Prism.Events;
using Prism.Mvvm;
using RVSCockpit.Models.CockpitVersion;
using RVSCockpit.ViewModels.Properties;
using SettingsService.Interfaces;

namespace RVSCockpit.ViewModels.PopupOverlay
{
    public class UpdateRequiredDesignVM : UpdateRequiredViewmodelBase
    {
        public UpdateRequiredDesignVM() : base()
        {
            // The field is assigned instead of the Version property. This skips the setter's
            // DownloadCommand.RaiseCanExecuteChanged call, since the parameterless base creates no
            // commands.
            _version = GetDemoData();
            _version.NextVersion.MustUpdate = true;
        }

        protected VersionInfo GetDemoData()
        {
            System.Xml.XmlDocument xDoc = new XmlDocument();
            string s = Resources.Version_ReychsPC;
            xDoc.LoadXml(s);
            VersionInfo v = VersionInfo.ToDocument(xDoc);
            // A non-empty installed version is needed, because Importance returns
            // NoUpdateAvailable for an empty one.
            v.InstalledVersion = "0.2.0.0";
            return v;
        }
    }
}
