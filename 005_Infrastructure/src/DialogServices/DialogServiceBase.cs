/*
 * Shows views registered in Prism regions as modal windows or as popups inside the main window,
 * and passes file and folder picker requests to picker objects created once per instance. Both
 * paths find the view by type name in a region and require an IDialogAware DataContext. They set
 * its FinishDialog to a closure that tears the dialog down and calls the caller's callback, then
 * invoke OnActivate with the notification. The modal path blocks until its window closes, while
 * the popup path returns at once. The logger and region manager come from Unity property
 * injection, so instances must be built by the container.
 */
using Infrastructure.DialogServices.MessageBox;
using Infrastructure.DialogServices.Viewmodels;
using Infrastructure.DialogServices.Views;
using Infrastructure.FrameworkDialogs;
using LogServices;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unity;
using Brushes = System.Windows.Media.Brushes;
using DialogResult = Infrastructure.FrameworkDialogs.DialogResult;
using HwndSource = System.Windows.Interop.HwndSource;
using UserControl = System.Windows.Controls.UserControl;

namespace Infrastructure.DialogServices
{
    //################################################################################################################################

    public class DialogServiceBase
    {
        SaveFileDialog _saveFileDialog;
        OpenFileDialog _openFileDialog;
        FolderBrowserDialog _folderBrowserDialog;

        /// <summary>
        /// Set by Unity after construction; both dialog paths log through it before any check.
        /// </summary>
        [Dependency]
        public ILogService _log { get; set; }

        [Dependency]
        public IRegionManager _regions { get; set; }
        [Dependency]
        public IEventAggregator _events { get; set; }


        public DialogServiceBase()
        {

            _openFileDialog = new OpenFileDialog();
            _saveFileDialog = new SaveFileDialog();
            _folderBrowserDialog = new FolderBrowserDialog();
        }

        public DialogResult ShowFolderBrowserDialog(IFolderBrowserDialog folderBrowserDialog)
        {
            return _folderBrowserDialog.ShowDialog(folderBrowserDialog);
        }
        public bool? ShowOpenFileDialog(IOpenFileDialog openFileDialog)
        {
            return _openFileDialog.ShowDialog(openFileDialog);
        }

        public bool? ShowSaveFileDialog(ISaveFileDialog saveFileDialog)
        {
            return _saveFileDialog.ShowDialog(saveFileDialog);
        }

        protected void ShowDialog(string viewname, DialogNotification notification) 
        {
            ShowDialog<IDialogNotification, DialogConfirmation>(viewname, notification, rc => { });
        }


        protected void ShowDialog(string viewname, DialogNotification notification, Action<IDialogConfirmation> callback)
        {
            ShowDialog<IDialogNotification, DialogConfirmation>(viewname, notification, callback);
        }

        /// <summary>
        /// Throws ArgumentException, after logging, when the view is missing from IDialogRegion,
        /// its DataContext is not IDialogAware, or the title is null or empty. Otherwise it blocks
        /// until the host window closes. The callback then receives the T2 passed to FinishDialog,
        /// or a new T2 with Confirmed = false when the window was closed another way.
        /// </summary>
        protected void ShowDialog<T,T2>(string viewname, T notification, Action<T2> callback) where T2: IDialogConfirmation where T :IDialogNotification
        {
            _log.Information(LogItem.Create($"Show Dialog {viewname}"));

            // Matched by the runtime type's short name; the first view in the region with that
            // name is used.
            UserControl container = GetView("IDialogRegion", viewname);

            if (container == null)
            {
                var msg = $"{viewname} is not UserControl or not registered with IDialogRegion";
                _log.Error(LogItem.Create(msg));
                throw new ArgumentException(msg);
            }
            //the view must have one IDialogAware DataContext
            IDialogAware dialogvm = container.DataContext as IDialogAware;

            if (dialogvm == null)
            {
                var msg = $"{viewname} is not IDialogAware";
                _log.Error(LogItem.Create(msg));
                throw new ArgumentException(msg);
            }
            if (string.IsNullOrEmpty(notification.Title))
            {
                var msg = $"IDialogNotification.Title must not be null or empty";
                _log.Error(LogItem.Create(msg));
                throw new ArgumentException(msg) ;
            }

            DialogHostForm formHost = new DialogHostForm();

            // GetHostView returns the hosted DialogHostView; its DataContext is the view model whose
            // Container the view shows as content.
            DialogHostViewmodel vm = (DialogHostViewmodel)formHost.GetHostView().DataContext;

            //view in the host
            vm.Container = container;

            bool finishDialogCalled = false;

            // Set the Finish Action of the viewmodel to the callback 
            dialogvm.FinishDialog = (result) =>
            {
                // The view model must pass a T2 or a derived type; anything else throws
                // InvalidCastException here, before the window is closed.
                callback((T2)result);

                formHost.Close();
                finishDialogCalled = true;
                _log.Information(LogItem.Create($"End Dialog {viewname}"));
            };
            //execut the onActivate

            dialogvm.OnActivate?.Invoke(notification);
            // The flag is set when OnActivate already called FinishDialog synchronously; then the
            // window is never shown and no cancel result follows.
            if (!finishDialogCalled)
            {
                // The window size is the view's MinWidth and MinHeight in device pixels plus 50.
                // For example, MinWidth 400 at 144 DPI (scale 1.5) gives 600 pixels and a
                // 650-pixel window. A view without minimums gets a 50 by 50 window.
                Size size = GetElementPixelSize(container);

                formHost.Width = (int)size.Width + 50;
                formHost.Height = (int)size.Height + 50;

                formHost.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

                formHost.Text = notification.Title;
                formHost.ShowDialog();
            }
            // FinisDialog nicht aufgerufen, als das Form geschlossen wird
    
            if (!finishDialogCalled)
            {
                // Activator.CreateInstance needs a public parameterless constructor on T2, which
                // these generic constraints do not demand; a T2 without one throws
                // MissingMethodException here.
                T2 cancelresult = Activator.CreateInstance<T2>();
                cancelresult.Confirmed = false;
                callback(cancelresult);
                _log.Information(LogItem.Create($"End Dialog {viewname}"));
            }
            formHost.Dispose();
        }
        /// <summary>
        /// Converts the UserControl's MinWidth and MinHeight to device pixels. It uses the DPI
        /// transform of the element's presentation source, or of a temporary HwndSource when the
        /// element is not shown yet.
        /// </summary>
        private Size GetElementPixelSize(UIElement element)
        {
            System.Windows.Media.Matrix matrix;
            var source = PresentationSource.FromVisual(element);
            if (source != null)
            {
                matrix = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                using (var src = new HwndSource(new System.Windows.Interop.HwndSourceParameters()))
                    matrix = src.CompositionTarget.TransformToDevice;
            }

            if (element.DesiredSize == new Size())
            {
                element.Measure(
                   new Size(double.PositiveInfinity, double.PositiveInfinity)
                );
            }

            var minSize = new Size(((UserControl)element).MinWidth, ((UserControl)element).MinHeight);

            var desiredPixelSize = (Size)matrix.Transform((Vector)minSize);
            return desiredPixelSize;
        }

        /// <summary>
        /// Get the view with the passed viewname 
        /// </summary>
        /// <param name="region"></param>
        /// <param name="viewName"></param>
        /// <returns></returns>
        private UserControl GetView(string region, string viewName)
        {

            // Null when the region is absent, no view has that type name, or the match is not a
            // UserControl.
            if (_regions.Regions.ContainsRegionWithName(region))
                return _regions.Regions[region].Views.FirstOrDefault(v => v.GetType().Name == viewName) as UserControl;

            return null;
        }

        /// <summary>
        /// Passes a null notification, so the view model's OnActivate must accept null.
        /// </summary>
        protected virtual void ShowPopup(string viewname)
        {
            ShowPopup<DialogNotification, DialogConfirmation>(viewname, null, rc => { });
        }

        /// <summary>
        /// The as cast turns any notification that is not a DialogNotification into null.
        /// </summary>
        protected virtual void ShowPopup(string viewname, IDialogNotification notification)
        {
            ShowPopup<DialogNotification, DialogConfirmation>(viewname, notification as DialogNotification, rc => { });
        }

        /// <summary>
        /// Returns at once: the view is activated in PopupContainerRegion and the overlay in
        /// PopupRegion, and the callback runs only when the view model calls FinishDialog. Throws
        /// ArgumentException when either view is missing or OnActivate is not set.
        /// </summary>
        protected void ShowPopup<T, T2>(string viewname, T notification, Action<T2> callback) where T2 : IDialogConfirmation, new() where T : IDialogNotification, new()
        {
            _log.Information(LogItem.Create($"Show popup: {viewname}"));

            // The overlay must be registered in PopupRegion and declares PopupContainerRegion
            // itself. Calling OnActivate(null) on its view model shows it; PopUpContainerViewmodel
            // sets IsPopupVisible.
            var popupContainerView = GetView("PopupRegion", "PopUpContainerView");

            if (popupContainerView == null)
            {
                var msg = "PopUpContainerView is not UserControl or not registered with PopupContainerRegion";
                _log.Error(LogItem.Create(msg));
                throw new ArgumentException(msg);
            }
            //the view must have one IDialogAware DataContext
            ((IDialogAware)popupContainerView.DataContext).OnActivate(null);

            var popupView = GetView("PopupContainerRegion", viewname);

            if (popupView == null)
            {
                var msg = $"{viewname} is not UserControl or not registered with PopupContainerRegion";
                _log.Error(LogItem.Create(msg));
                throw new ArgumentException(msg);
            }
            //the view must have one IDialogAware DataContext
            IDialogAware dialogvm = (IDialogAware)popupView.DataContext;


            // Both views are deactivated before the callback runs. As in ShowDialog, the result
            // must be a T2.
            dialogvm.FinishDialog = (result) =>
            {

                _regions.Regions["PopupContainerRegion"].Deactivate(popupView);
                _regions.Regions["PopupRegion"].Deactivate(popupContainerView);

                callback((T2)result);
                _log.Information(LogItem.Create($"End Dialog {viewname}"));

            };

            if (dialogvm.OnActivate == null)
            {
                var msg = $"OnActivate not set in {dialogvm.GetType().Name}";
                _log.Error(LogItem.Create(msg));
                throw new ArgumentException(msg);
            }
            dialogvm.OnActivate?.Invoke(notification);

            _regions.Regions["PopupContainerRegion"].Activate(popupView);
            _regions.Regions["PopupRegion"].Activate(popupContainerView);
        }
    }
}
