/*
 * Wraps an RVSInstance for display in the instance list, adding an owner flag and a
 * stored-credential flag, and converts back to an RVSInstance when credentials are checked.
 * RVSInstanceViewmodels.GetRVSInstances builds the list from settings. For Sbay installations it
 * yields at most one entry derived from the Reych data. Otherwise it yields one entry per
 * configured instance, with the owner flag set from the settings' current owner guid.
 */
using Infrastructure.Constants;
using LogServices;
using RVSCockpit.Models.ReychsDescriptor;
using RVSCockpit.Models.ReychsStammdaten;
using SettingsService;
using SettingsService.Interfaces;
using System;
using System.Collections.Generic;
using RVSCockpit.DAL.Services;

namespace RVSCockpit.ViewModels.LaunchRVS
{
    public class RVSInstanceViewmodel
    { 
        public RVSInstanceViewmodel()
        {
            _HasCredentialsStored = false;
        }

        private bool _HasCredentialsStored;
        public bool IsCurrentOwner { get; set; }
        /// <summary>
        /// Outside design mode the getter asks CredentialUtilHelper on every read, using a fresh
        /// RVSInstance built from this object, and the setter's value is not used. Only in design
        /// mode does the stored field come back.
        /// </summary>
        public bool HasCredentialsStored {
            get {
                if(CommonConstants.IsDesignMode == false)
                {
                    // Real credential should be fetched
                    return CredentialUtilHelper.HasCredentialsSaved(this.GetRVSInstance());
                }
                return _HasCredentialsStored;
            }

            set
            {
                _HasCredentialsStored = value;
            }
        }

        public string InstallationsModeText => this.InstallationType.ToString();

        /// <summary>
        /// A null instance leaves every property at its default. IsCurrentOwner is not copied and
        /// is left for the caller to set.
        /// </summary>
        public RVSInstanceViewmodel(RVSInstance instance)
        {
            if (instance != null)
            {
                this.Created = instance.Created;
                this.InstallationType = instance.InstallationType;
                this.InstanceGuid = instance.InstanceGuid;
                this.LastExportToTimestamp = instance.LastExportToTimestamp;
                this.LastImportFromTimestamp = instance.LastImportFromTimestamp;
                this.Rittername = instance.Rittername;
                this.SystemName = instance.SystemName;
            }
        }

        public static implicit operator RVSInstanceViewmodel(RVSInstance rvsInstance)
            => new RVSInstanceViewmodel(rvsInstance);

        /// <summary>
        /// Only the guid, installation type, system name and Rittername go into the new instance;
        /// Created and the export and import timestamps do not.
        /// </summary>
        public RVSInstance GetRVSInstance()
            => new RVSInstance(InstanceGuid, InstallationType, SystemName, Rittername);
        public Guid InstanceGuid { get; set; }
        public InstallationTypeEnum InstallationType { get; set; }
        public DateTime Created { get; set; }
        public string SystemName { get; set; }
        public string Rittername { get; set; }
        public DateTime? LastExportToTimestamp { get; set; }
        public DateTime? LastImportFromTimestamp { get; set; }        
    }

    public class RVSInstanceViewmodels
    {
        public static List<RVSInstanceViewmodel> GetRVSInstances(ISettingsManager settings, IRegistryService registry)
        {
            List<RVSInstanceViewmodel> result = new List<RVSInstanceViewmodel>();
            // For Sbay an empty ReychsGuid yields an empty list. The single entry uses the
            // Reychsnummer as system name and the Reychsname as Rittername, and its owner flag
            // stays false.
            if (registry.InstallationType == InstallationTypeEnum.Sbay)
            {
                if (settings.Reych.ReychsGuid != Guid.Empty)
                {
                    // Destiny guarantees, there is only one instance for SBAY
                    RVSInstanceViewmodel singleInstance = new RVSInstanceViewmodel(new RVSInstance(settings.Reych.ReychsGuid, InstallationTypeEnum.ServerRR,
                        settings.Reych.Reychsnummer.ToString(), settings.Reych.Reychsname));
                    result.Add(singleInstance);
                }
            }
            else
            {
                foreach (var instance in settings.Reych.RVSInstances)
                {
                    var vm = new RVSInstanceViewmodel(instance);
                    vm.IsCurrentOwner = settings.CurrentDbOwnerGuid == vm.InstanceGuid;
                    result.Add(vm);
                }
            }
            return result;
        }
    }
}
