/*
 * Windows Forms window that hosts a WPF DialogHostView in an ElementHost filling the client area.
 * The dialog service sets the content to show through the view's DialogHostViewmodel, which it
 * reaches via GetHostView.
 */
using LogServices;
using System;
using System.Windows.Controls;
using System.Windows.Forms;
using Unity;
using UserControl = System.Windows.Controls.UserControl;
using WinForms = System.Windows.Forms;

namespace Infrastructure.DialogServices.Views
{
    public partial class DialogHostForm : Form
    {
        private ILogService _log;
        [Dependency]
        public ILogService log
        {
            get
            {
                return _log;
            }

            set
            {
                _log = value;
            }
        }

        #region KonstruktorenDestruktoren

        public DialogHostForm()
        {
            InitializeComponent();
            // Resolved from the service locator, so a provider must be configured before any form
            // is created.
            var ucmodule = CommonServiceLocator.ServiceLocator.Current.GetInstance<DialogHostView>();
            elementHost1.Child = ucmodule;
            elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;


        }

        /// <summary>
        /// Returns the hosted view, not its view model; callers read DataContext from it.
        /// </summary>
        public UserControl GetHostView()
        {

            return (UserControl)elementHost1.Child;
        }

        private void DialogHostForm_Load(object sender, EventArgs e)
        {
          
        }


        private void DialogHostForm_FormClosing(object sender, WinForms.FormClosingEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
