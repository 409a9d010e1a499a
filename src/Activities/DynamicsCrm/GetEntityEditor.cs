/*
 * Edits an entity-retrieval activity: an entity logical name, an entity id, a result dataset and,
 * optionally, a column list, plus connection settings held in serverControl. The logical name and
 * the column list can each be picked in a modal CrmBrowser. The column browser is seeded with the
 * current logical name and refuses to open without one. Activity parameters flow into
 * serverControl on load and back out on change. Validation checks the text fields in order before
 * deferring to serverControl.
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
    /// Interaction logic for GetEntityEditor
    /// </summary>
    [ActivityPresentation(Presents = typeof(GetEntityActivity), AutowireBinder = true)]
    public partial class GetEntityEditor : Plugins.UI.WPF.ActivityPropertyPane
    {


        /// <summary>
        /// PROPERTIES
        /// </summary>
        public Binders.DynamicsCrm.GetEntityBinder Binder
        {
            get { return DataContext as Binders.DynamicsCrm.GetEntityBinder; }
            set { DataContext = value; }
        }


        public GetEntityEditor()
        {
            InitializeComponent();

            serverControl.ActivePane = this;
            serverControl.ActionWindow = ActionWindow;

            this.ActivityChanged += new ActivityChangedEventHandler(GetEntityEditor_ActivityChanged);
            this.ActivityChanging += new ActivityChangingEventHandler(GetEntityEditor_ActivityChanging);
            this.ActivityValidating += new ActivityValidateEventHandler(GetEntityEditor_ActivityValidating);

        }


        private void GetEntityEditor_ActivityValidating(object sender, ActivityValidateEventArgs args)
        {

            // Stays false unless every check below passes; the first empty field returns at once,
            // so the checks after it are not run.
            args.IsValid = false;

            if (!Validate(txtEntityLogicalName, !String.IsNullOrEmpty(txtEntityLogicalName.Text), R.ErrorMissingEntityLogicalName)) return;

            if (!Validate(txtEntityId, !String.IsNullOrEmpty(txtEntityId.Text), R.ErrorMissingEntityId)) return;

            if (!Validate(txtResultDataset, !String.IsNullOrEmpty(txtResultDataset.Text), R.ErrorMissingDataset)) return;

            // Column names are needed only when rdbSpecifiedColumns is ticked; a null IsChecked
            // counts as not ticked.
            if (rdbSpecifiedColumns.IsChecked == true)
            {
                if (!Validate(txtSpecifiedColumns, !String.IsNullOrEmpty(txtSpecifiedColumns.Text), R.ErrorMissingSpecifiedColumns)) return;
            }

            // Connection settings are checked last, after all field checks.
            if (!serverControl.Validate()) return;

            args.IsValid = true;

        }


        private void GetEntityEditor_ActivityChanging(object sender, ActivityChangingEventArgs args)
        {

            AmlParam Parameters = args.Parameters;

            serverControl.Save(Parameters);

        }


        private void GetEntityEditor_ActivityChanged(object sender, ActivityChangedEventArgs args)
        {

            AmlParam Parameters = args.Parameters;

            serverControl.Load(Parameters);

            // Expands expList on every load.
            expList.IsExpanded = true;

        }


        private void txtEntityLogicalName_FileBrowserButtonClicked(object sender, Plugins.UI.WPF.Controls.FileBrowserButtonClickedEventArgs args)
        {
            try
            {

                // Runs before the browser exists, so whatever it saves precedes the browser's
                // sessionControl.Load.
                serverControl.Save();

                // An empty second argument opens the browser without an entity; the pick lands in
                // txtEntityLogicalName via Entity_BrowserHandler.
                CrmBrowser BrowserWindow = new CrmBrowser(this, String.Empty);
                BrowserWindow.Owner = (Window)this.ActionWindow;
                BrowserWindow.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
                BrowserWindow.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Entity_BrowserHandler);
                BrowserWindow.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);

                BrowserWindow.sessionControl.Load();

                BrowserWindow.ShowDialog();

            }
            catch (Exception ex)
            {
                // Any failure, including an ActionWindow that cannot be cast to Window, is shown
                // as a message rather than propagated.
                System.Windows.MessageBox.Show(ex.Message);

            }
            finally
            {
                // Set in every outcome, success, failure or cancel.
                args.Handled = true;
            }
        }


        void Entity_BrowserHandler(string result)
        {
            txtEntityLogicalName.Text = result;
        }
        /// <summary>
        /// Closes the dialog that raised the cancel event.
        /// </summary>
        void crmBrowser_BrowserCancel(object sender)
        {
            (sender as CrmBrowser).Close();
        }


        private void txtSpecifiedColumns_FileBrowserButtonClicked(object sender, Plugins.UI.WPF.Controls.FileBrowserButtonClickedEventArgs args)
        {

            // A logical name is required first because it is passed to the CrmBrowser constructor
            // below.
            if (!Validate(txtEntityLogicalName, !String.IsNullOrEmpty(txtEntityLogicalName.Text), R.ErrorMissingEntityLogicalName)) return;

            try
            {

                serverControl.Save();

                // Seeds the browser with the typed logical name: typing account passes "account"
                // instead of String.Empty. The chosen columns return through
                // Attributes_BrowserHandler.
                CrmBrowser BrowserWindow = new CrmBrowser(this, txtEntityLogicalName.Text);
                BrowserWindow.Owner = (Window)this.ActionWindow;
                BrowserWindow.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
                BrowserWindow.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Attributes_BrowserHandler);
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
                args.Handled = true;
            }

        }


        void crmBrowser_BroswerLoadPasswords(object sender)
        {
            // Raised through BrowserLoadCtrl by either browser this pane opens; it reloads
            // serverControl with its parameterless Load.
            serverControl.Load();
        }


        void Attributes_BrowserHandler(string result)
        {
            // Replaces, rather than appends to, any columns already typed.
            txtSpecifiedColumns.Text = result;
        }
    }

}
