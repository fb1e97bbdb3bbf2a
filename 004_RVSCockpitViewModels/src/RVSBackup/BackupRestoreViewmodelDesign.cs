/*
 * Fills a backup/restore view model with fixed sample values for the screen designer. The
 * parameterless base constructor runs first, then the constructor sets each property directly:
 * target path, free space, two sample backup entries, file timestamps, column sort states and
 * messages. A mock registry is wrapped in RegistryService, so the registry-backed members read the
 * mock instead of a real registry.
 */
using System;
using System.Collections.Generic;
using LogServices;
using RVSCockpit.Models.Backup;

namespace RVSCockpit.ViewModels.RVSBackup
{
    public class BackupRestoreViewmodelDesign : BackupRestoreViewmodel
    {
        public BackupRestoreViewmodelDesign() : base()
        {
            PathToBackup = @"F:\";
            IsBackupEnabled = false;
            TotalSize = 315678L;
            // The long literals keep the product in 64-bit arithmetic. 4 * 1024 * 1024 * 1024 is
            // 4294967296, which would overflow if computed as int.
            FreeSpaceOnDrive = 4L * 1024L * 1024L * 1024L;
            // fillDemoData resets TotalSize to 0 and adds the two sample sizes. After this call
            // TotalSize is 289000 + 289000 = 578000.
            fillDemoData();
            ShowMessage("Hierher kommt eine Nachricht");
            // The mock registry is created for the Production installation type.
            registry = new RegistryService(new MockRegistry(InstallationTypeEnum.Production));
            // PathToRvs and RvsFilename come from the base view model. Path.Combine adds a
            // separator between them only when one is missing.
            RvsCurrent = System.IO.Path.Combine(PathToRvs, RvsFilename);
            RvsCreated = new DateTime(2016, 9, 6, 14, 35, 22);
            RvsLastWrite = new DateTime(2016, 9, 6, 14, 35, 22);
            RvsDatenCreated = new DateTime(2016, 9, 6, 14, 35, 22);
            RvsDatenLastWrite = new DateTime(2016, 9, 6, 14, 35, 22);
            // Each column gets a preset sort state, so the designer shows the up, down and unknown
            // arrow variants at once.
            HeaderSort = new BackupItemHeaderViewModel();
            HeaderSort.SortOrderFileName = BackupItemHeaderViewModel.SortOrderEnum.Unknown; ;
            HeaderSort.SortOrderCreated = BackupItemHeaderViewModel.SortOrderEnum.Down;
            HeaderSort.SortOrderFileSize = BackupItemHeaderViewModel.SortOrderEnum.Up;
            HeaderSort.SortOrderModified = BackupItemHeaderViewModel.SortOrderEnum.Down;
            ShowMessage("Nachricht");
            Version = "1.0.0";
        }

        /// <summary>
        /// Builds the two entries in a temporary list while adding their sizes to TotalSize. The
        /// list is then wrapped in a new ObservableCollection, so the binding sees a single
        /// assignment of BackupItemList.
        /// </summary>
        private void fillDemoData()
        {
            List<BackupItemModel> tmpl = new List<BackupItemModel>();
            TotalSize = 0;
            BackupItemModel ltm;
            ltm = new BackupItemModel()
            {
                Filename = @"F:\RVS-20160906.fmpur",
                FileSize = 289000,
                Created = new DateTime(2016, 9, 6, 14, 35, 22),
                LastModified = new DateTime(2016, 9, 7, 19, 18, 09),
                ZipComment = "Das ist ein ganz schön langer Kommentar. Er sollte schon über mindestens zwei Zeilen gehen oder vielleicht auch mehr"
            };
            TotalSize += ltm.FileSize;
            tmpl.Add(ltm);
            ltm = new BackupItemModel()
            {
                Filename = @"F:\RVS-20160905.fmpur",
                FileSize = 289000,
                Created = new DateTime(2016, 9, 5, 17, 21, 28),
                LastModified = new DateTime(2016, 9, 7, 19, 18, 09),
                ZipComment = "Das ist ein ganz schön langer Kommentar. Er sollte schon über mindestens zwei Zeilen gehen oder vielleicht auch mehr"
            };
            TotalSize += ltm.FileSize;
            tmpl.Add(ltm);
            BackupItemList = new System.Collections.ObjectModel.ObservableCollection<BackupItemModel>(tmpl);
        }
    }
}
