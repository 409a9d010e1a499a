/*
 * Edits an audit enable/disable activity whose connection settings live in serverControl and whose
 * optional entity logical name is typed or picked through a modal CrmBrowser dialog. The pane
 * events route activity parameters into serverControl on load and back out on change. Validation
 * demands a logical name only when chbEntity is ticked, then defers to serverControl.
 */
using System;
using System.Windows;

using BelveNex.Plugins;
using BelveNex.Resources.Plugins.Crm;
using BelveNex.Plugins.Crm.UI.Controls;

using BelveNex.Plugins.Crm.Activities.DynamicsCrm;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;

using BelveNex.Plugins.UI;


namespace BelveNex.Plugins.Crm.UI.Activities.DynamicsCrm
{
    /// <summary>
    /// Interaction logic for EnableDisableAuditEditor
    /// </summary>
    [ActivityPresentation(Presents = typeof(EnableDisableAuditActivity), AutowireBinder = true)]
    public partial class EnableDisableAuditEditor : Plugins.UI.WPF.ActivityPropertyPane
    {


        /// <summary>
        /// PROPERTIES
        /// </summary>
        public Binders.DynamicsCrm.EnableDisableAuditBinder Binder
        {
            get { return DataContext as Binders.DynamicsCrm.EnableDisableAuditBinder; }
            set { DataContext = value; }
        }


        public EnableDisableAuditEditor()
        {
            InitializeComponent();

            // The server control receives this pane and the ActionWindow value as it stands at
            // construction, before any activity is loaded.
            serverControl.ActivePane = this;
            serverControl.ActionWindow = ActionWindow;

            this.ActivityChanged += new ActivityChangedEventHandler(EnableDisableAuditEditor_ActivityChanged);
            this.ActivityChanging += new ActivityChangingEventHandler(EnableDisableAuditEditor_ActivityChanging);
            this.ActivityValidating += new ActivityValidateEventHandler(EnableDisableAuditEditor_ActivityValidating);

        }


        private void EnableDisableAuditEditor_ActivityValidating(object sender, ActivityValidateEventArgs args)
        {

            args.IsValid = false;

            // IsChecked is a nullable bool, so an unset box counts as unticked and skips the name
            // check.
            if (chbEntity.IsChecked == true)
            {
                if (!Validate(txtEntityLogicalName, !String.IsNullOrEmpty(txtEntityLogicalName.Text), R.ErrorMissingEntityLogicalName)) return;
            }

            if (!serverControl.Validate()) return;

            args.IsValid = true;

        }


        private void EnableDisableAuditEditor_ActivityChanging(object sender, ActivityChangingEventArgs args)
        {

            AmlParam Parameters = args.Parameters;

            serverControl.Save(Parameters);

        }


        private void EnableDisableAuditEditor_ActivityChanged(object sender, ActivityChangedEventArgs args)
        {

            AmlParam Parameters = args.Parameters;

            serverControl.Load(Parameters);

            // Expands expList each time an activity is loaded.
            expList.IsExpanded = true;

        }


        private void txtEntityLogicalName_FileBrowserButtonClicked(object sender, Plugins.UI.WPF.Controls.FileBrowserButtonClickedEventArgs args)
        {
            try
            {

                // The parameterless Save runs before the browser is built, so it completes before
                // the browser's sessionControl.Load below.
                serverControl.Save();

                // Passes an empty string where the columns picker in the entity editor passes an
                // entity name; the pick comes back through Entity_BrowserHandler.
                CrmBrowser BrowserWindow = new CrmBrowser(this, String.Empty);
                // An ActionWindow that is not a Window makes this cast throw, and the catch turns
                // that into a message box.
                BrowserWindow.Owner = (Window)this.ActionWindow;
                BrowserWindow.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
                BrowserWindow.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Entity_BrowserHandler);
                BrowserWindow.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);

                BrowserWindow.sessionControl.Load();

                BrowserWindow.ShowDialog();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }
            finally
            {
                // Marks the click handled whether the browser opened, failed or was cancelled.
                args.Handled = true;
            }
        }


        void crmBrowser_BroswerLoadPasswords(object sender)
        {
            // Raised by the browser through BrowserLoadCtrl; it reloads serverControl via its
            // parameterless Load.
            serverControl.Load();
        }


        void Entity_BrowserHandler(string result)
        {
            txtEntityLogicalName.Text = result;
        }
        void crmBrowser_BrowserCancel(object sender)
        {
            (sender as CrmBrowser).Close();
        }


    }


}
