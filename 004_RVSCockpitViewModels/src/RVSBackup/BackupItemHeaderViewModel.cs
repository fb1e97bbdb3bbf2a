/*
 * Holds one sort direction for each column of the backup file list header: file name, size,
 * creation time and modification time. Each property notifies bindings on change. Nothing here
 * resets the other columns when one is set, so keeping a single active column is up to the caller.
 */
using Prism.Mvvm;

namespace RVSCockpit.ViewModels.RVSBackup
{
    public class BackupItemHeaderViewModel : BindableBase
    {
        #region [Fields]
        private SortOrderEnum _SortOrderFileName;
        private SortOrderEnum _SortOrderFileSize;
        private SortOrderEnum _SortOrderCreated;
        private SortOrderEnum _SortOrderModified;
        #endregion

        #region [Properties]

        public SortOrderEnum SortOrderFileName
         {
            get { return _SortOrderFileName; }
            set { SetProperty(ref _SortOrderFileName, value); }
        }

        public SortOrderEnum SortOrderFileSize
        {
            get { return _SortOrderFileSize; }
            set { SetProperty(ref _SortOrderFileSize, value); }
        }

        public SortOrderEnum SortOrderCreated
        {
            get { return _SortOrderCreated; }
            set { SetProperty(ref _SortOrderCreated, value); }
        }

        public SortOrderEnum SortOrderModified
        {
            get { return _SortOrderModified; }
            set { SetProperty(ref _SortOrderModified, value); }
        }

        #endregion



        #region [Datatypes]

        public enum SortOrderEnum
        {
            /// <summary>
            /// As the first member it is the enum's default value, so every column starts as
            /// Unknown until set.
            /// </summary>
            Unknown,
            Up,
            Down
        }

        #endregion
    }
}
