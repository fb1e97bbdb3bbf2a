/*
 * Holds one sort direction for each column header of the branch list, as bindable properties that
 * start at Unknown. Each setter goes through BindableBase.SetProperty, so bound header views are
 * notified only on a real change. ManageSatelliteViewmodel calls Reset whenever it replaces its
 * row collection, and the design view model sets some directions to preview them.
 */
using Prism.Mvvm;

namespace RVSCockpit.ViewModels.Settings
{
    /// <summary>
    /// This ViewModel models the sort-order of the headers. It is needed
    /// to sort the <see cref="RVSInstances"/> list, so we need to know
    /// which header has been clicked first/second/third/....
    /// </summary>
    public class RVSHeaderSortViewmodel : BindableBase
    {
        /// <summary>
        /// Unknown is 0, so it is also the default value of every backing field before any setter
        /// runs.
        /// </summary>
        public enum SortOrderEnum
        {
            /// <summary>
            /// Use <see cref="Unknown"/> whenever a sort-function is being reset.
            /// </summary>
            Unknown = 0,
            Up,
            Down,
        }

        private SortOrderEnum _SortOrderInstanceGuid;
        private SortOrderEnum _SortOrderCreated;
        private SortOrderEnum _SortOrderSystemName;
        private SortOrderEnum _SortOrderRittername;
        private SortOrderEnum _SortOrderLastExportTimeStamp;
        private SortOrderEnum _SortOrderLastImportTimeStamp;

        public RVSHeaderSortViewmodel()
        {
            // The fields already hold Unknown here, so this Reset changes no value and raises no
            // notifications.
            Reset();
        }

        /// <summary>
        /// Sets all six directions to Unknown. Because SetProperty only notifies on a change, only
        /// columns that held Up or Down raise PropertyChanged.
        /// </summary>
        public void Reset()
        {
            SortOrderCreated = SortOrderEnum.Unknown;
            SortOrderInstanceGuid = SortOrderEnum.Unknown;
            SortOrderLastExportTimeStamp = SortOrderEnum.Unknown;
            SortOrderLastImportTimeStamp = SortOrderEnum.Unknown;
            SortOrderRittername = SortOrderEnum.Unknown;
            SortOrderSystemName = SortOrderEnum.Unknown;
        }

        /// <summary>
        /// The six properties follow the same pattern and differ only in the column they describe.
        /// </summary>
        public SortOrderEnum SortOrderInstanceGuid {
            get { return _SortOrderInstanceGuid; }
            set { SetProperty(ref _SortOrderInstanceGuid, value); }
        }
        public SortOrderEnum SortOrderCreated {
            get { return _SortOrderCreated; }
            set { SetProperty(ref _SortOrderCreated, value); }
        }
        public SortOrderEnum SortOrderSystemName {
            get { return _SortOrderSystemName; }
            set { SetProperty(ref _SortOrderSystemName, value); }
        }
        public SortOrderEnum SortOrderRittername {
            get { return _SortOrderRittername; }
            set { SetProperty(ref _SortOrderRittername, value); }
        }
        public SortOrderEnum SortOrderLastExportTimeStamp {
            get { return _SortOrderLastExportTimeStamp; }
            set { SetProperty(ref _SortOrderLastExportTimeStamp, value); }
        }
        public SortOrderEnum SortOrderLastImportTimeStamp {
            get { return _SortOrderLastImportTimeStamp; }
            set { SetProperty(ref _SortOrderLastImportTimeStamp, value); }
        }
    }
}
