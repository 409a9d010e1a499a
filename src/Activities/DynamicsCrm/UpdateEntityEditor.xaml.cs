/*
 * Edits an update-entity activity in a WPF property pane: an entity logical name, an entity id,
 * connection settings held by serverControl, and an attribute grid bound to Binder.Attribute. Base
 * pane events load settings when the activity changes, save them while it is changing, and
 * validate required fields. Both browse actions save serverControl, then open a modal CrmBrowser
 * owned by the action window whose callbacks fill the entity name or rebuild the attribute rows.
 * Attribute selection copies Binder.Attribute into AttributesList, shares that dictionary with the
 * browser, and rebuilds the binder collection from it on the browser's result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;


using BelveNex.Plugins;
using BelveNex.Plugins.Crm;
using BelveNex.Plugins.Crm.Data;
using BelveNex.Plugins.Crm.Constructs;
using BelveNex.Plugins.UI;
using BelveNex.Plugins.UI.WPF;
using BelveNex.Plugins.UI.WPF.Controls;
using BelveNex.Plugins.Crm.UI.Controls;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;
using BelveNex.Plugins.Crm.Activities.DynamicsCrm;

using R = BelveNex.Resources.Plugins.Crm.R;

namespace BelveNex.Plugins.Crm.UI.Activities.DynamicsCrm
{
    [ActivityPresentation(Presents = typeof(UpdateEntityActivity), AutowireBinder = true)]

    public partial class UpdateEntityEditor : ActivityPropertyPane
    {
        /// <summary>
        /// Keyed by logical name and handed to the attribute browser by reference; its contents at
        /// callback time become the attribute rows.
        /// </summary>
        public Dictionary<string, ItemConstruct> AttributesList { get; set; }
        
        public UpdateEntityEditor()
        {
            this.InitializeComponent();

            AttributesList = new Dictionary<string, ItemConstruct>();

            attributeDataGrid.ParentPropertyPane = this;
            serverControl.ActivePane = this;            
            // Assigns the base ActionWindow value current when the constructor runs.
            serverControl.ActionWindow = base.ActionWindow;

            //Events
            base.ActivityChanged += new ActivityChangedEventHandler(UpdateEntityEditor_ActivityChanged);
            base.ActivityChanging += new ActivityChangingEventHandler(UpdateEntityEditor_ActivityChanging);
            base.ActivityValidating += new ActivityValidateEventHandler(UpdateEntityEditor_ActivityValidating);
        }

        /// <summary>
        /// Returns null unless DataContext holds an UpdateEntityBinder; the change and browse
        /// handlers dereference it directly.
        /// </summary>
        public UpdateEntityBinder Binder
        {
            get { return this.DataContext as UpdateEntityBinder; }
            set { this.DataContext = value; }
        }
        
        void UpdateEntityEditor_ActivityValidating(object sender, ActivityValidateEventArgs args)
        {
            // Preset to invalid so any early return rejects the activity; only the first failing
            // check is reported, for example a missing entity name hides a missing id.
            args.IsValid = false;
                      
            if (!Validate(txtEntityLogicalName, string.IsNullOrEmpty(txtEntityLogicalName.Text) == false, R.ErrorMissingEntityLogicalName)) return;

            // Both the entity name and the id must be non-empty text.
            if (!Validate(txtEntityId, string.IsNullOrEmpty(txtEntityId.Text) == false, R.ErrorMissingEntityId)) return;

            if (!serverControl.Validate()) return;

            args.IsValid = true;
        }

        void UpdateEntityEditor_ActivityChanging(object sender, ActivityChangingEventArgs args)
        {
            AmlParam parameters = args.Parameters;

            // This handler writes only the connection settings into the parameters.
            serverControl.Save(parameters);
        }

        void UpdateEntityEditor_ActivityChanged(object sender, ActivityChangedEventArgs args)
        {
            AmlParam parameters = args.Parameters;

            // Binds the grid to the binder's own collection, which Attribute_BrowserHandler clears
            // and refills in place.
            attributeDataGrid.dataGrid.ItemsSource = Binder.Attribute;
            
            serverControl.Load(parameters);

            expList.IsExpanded = true;
        }       
               
        private void txtEntityLogicalName_FileBrowserButtonClicked(object sender, FileBrowserButtonClickedEventArgs args)
        {
            try
            {
                serverControl.Save();
                CrmBrowser crmBrowser = new CrmBrowser(this, string.Empty);
                crmBrowser.Owner = (Window)base.ActionWindow;
                crmBrowser.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
                crmBrowser.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Entity_BrowserHandler);
                crmBrowser.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);
                crmBrowser.sessionControl.Load();
                crmBrowser.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Marked handled in finally, so this happens even when opening the browser throws.
                args.Handled = true;
            }
        }

        private void crmBrowser_BroswerLoadPasswords(object sender)
        {
            // Invoked by the browser's BrowserLoadCtrl callback and reloads serverControl without
            // parameters.
            serverControl.Load();
        }

        private void Entity_BrowserHandler(string result)
        {
            txtEntityLogicalName.Text = result;
        }

        private void crmBrowser_BrowserCancel(object sender)
        {
            (sender as CrmBrowser).Close();
        }

        private void btnSelectAttributes_Click(object sender, RoutedEventArgs e)
        {
            // The browser is constructed with this entity name, so an empty name stops here before
            // saving or loading anything.
            if (!Validate(txtEntityLogicalName, string.IsNullOrEmpty(txtEntityLogicalName.Text) == false, R.ErrorMissingEntityLogicalName)) return;

            try
            {
                // Connection settings are saved before the browser exists, and the dictionary is
                // refreshed from the binder before it is handed over.
                serverControl.Save();
                LoadAttributeList();

                CrmBrowser crmBrowser = new CrmBrowser(this, txtEntityLogicalName.Text);
                crmBrowser.AttributesList = AttributesList;
                crmBrowser.Owner = (Window)base.ActionWindow;
                crmBrowser.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
                crmBrowser.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Attribute_BrowserHandler);
                crmBrowser.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);
                // Loads the browser's session control, then ShowDialog blocks until the dialog
                // closes.
                crmBrowser.sessionControl.Load();
                crmBrowser.ShowDialog();
            }
            catch (Exception ex)
            {
                // Exceptions from saving, the dictionary refresh or the browser all surface as a
                // message box.
                MessageBox.Show(ex.Message);
            }

        }

        private void LoadAttributeList()
        {
            // Clearing prevents stale keys from a previous browse surviving into this one.
            AttributesList.Clear();

            foreach (BelveNex.Plugins.Crm.Data.Attribute attribute in Binder.Attribute)
            {
                ItemConstruct item = new ItemConstruct();
                item.Name = attribute.LogicalName;
                item.Type = attribute.Type;
                item.Value = attribute.Value;
                // Each row from the binder starts selected, so three attributes yield three
                // selected items.
                item.Selected = true;
                // A duplicate or null logical name makes Add throw, which the caller turns into a
                // message box.
                AttributesList.Add(attribute.LogicalName, item);
            }
        }

        /// <summary>
        /// Ignores result and rebuilds the rows from AttributesList.
        /// </summary>
        private void Attribute_BrowserHandler(string result)
        {
            // After clearing, one attribute is added per non-null dictionary value; for example,
            // keys with values A, null and B give rows A and B.
            Binder.Attribute.Clear();
            foreach (string key in AttributesList.Keys)
            {
                ItemConstruct item = AttributesList[key];
                if (item != null)
                {
                    BelveNex.Plugins.Crm.Data.Attribute attribute = new BelveNex.Plugins.Crm.Data.Attribute();
                    attribute.LogicalName = item.Name;
                    attribute.Type = item.Type;
                    attribute.Value = item.Value;
                    Binder.Attribute.Add(attribute);
                }
            }
        }
           
    }
}
