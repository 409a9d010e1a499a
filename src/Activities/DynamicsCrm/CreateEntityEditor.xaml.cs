/*
 * Edits a create-entity activity in a WPF property pane: an entity logical name, a result
 * variable, connection settings held by serverControl, and a grid of attributes bound to
 * Binder.Attribute. The base pane's ActivityChanged, ActivityChanging and ActivityValidating
 * events drive loading, saving and checking. Both browse actions save serverControl, open a modal
 * CrmBrowser owned by the action window, and route its callbacks back to handlers here. For
 * attribute selection, Binder.Attribute is copied into AttributesList, that same dictionary is
 * handed to the browser, and when the browser reports a result the binder collection is rebuilt
 * from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Security.Cryptography.X509Certificates;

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
    [ActivityPresentation(Presents = typeof(CreateEntityActivity), AutowireBinder = true)]

    public partial class CreateEntityEditor : ActivityPropertyPane
    {
        /// <summary>
        /// Keyed by attribute logical name and passed to the attribute browser by reference, so
        /// whatever entries it holds when Attribute_BrowserHandler runs become the new attribute
        /// rows.
        /// </summary>
        public Dictionary<string, ItemConstruct> AttributesList { get; set; }

        public CreateEntityEditor()
        {
            this.InitializeComponent();

            AttributesList = new Dictionary<string, ItemConstruct>();

            attributeDataGrid.ParentPropertyPane = this;
            serverControl.ActivePane = this;
            // Takes the base ActionWindow value as it stands when the constructor runs.
            serverControl.ActionWindow = base.ActionWindow;

            //Events
            base.ActivityChanged += new ActivityChangedEventHandler(CreateEntityEditor_ActivityChanged);
            base.ActivityChanging += new ActivityChangingEventHandler(CreateEntityEditor_ActivityChanging);
            base.ActivityValidating += new ActivityValidateEventHandler(CreateEntityEditor_ActivityValidating);
        }

        /// <summary>
        /// Typed view of DataContext; it yields null when DataContext holds anything other than a
        /// CreateEntityBinder, and every handler that reads Binder assumes it is set.
        /// </summary>
        public CreateEntityBinder Binder
        {
            get { return this.DataContext as CreateEntityBinder; }
            set { this.DataContext = value; }
        }
        
        void CreateEntityEditor_ActivityValidating(object sender, ActivityValidateEventArgs args)
        {
            // Starts invalid so each early return leaves the activity rejected; checks run in
            // order and stop at the first failure, so an empty entity name reports only that error
            // even if the result variable is also empty.
            args.IsValid = false;
                      
            if (!Validate(txtEntityLogicalName, string.IsNullOrEmpty(txtEntityLogicalName.Text) == false, R.ErrorMissingEntityLogicalName)) return;

            if (!Validate(cmbResultVar, string.IsNullOrEmpty(cmbResultVar.Text) == false, R.ErrorMissingResultVariable)) return;

            if (!serverControl.Validate()) return;

            args.IsValid = true;
        }

        void CreateEntityEditor_ActivityChanging(object sender, ActivityChangingEventArgs args)
        {
            AmlParam parameters = args.Parameters;

            // Only the connection settings are written into the parameters by this handler.
            serverControl.Save(parameters);
        }
               
        void CreateEntityEditor_ActivityChanged(object sender, ActivityChangedEventArgs args)
        {
            AmlParam parameters = args.Parameters;

            // The grid and Attribute_BrowserHandler work on the same collection object, so rows
            // rebuilt by the browser callback are the rows the grid is bound to.
            attributeDataGrid.dataGrid.ItemsSource = Binder.Attribute;

            serverControl.Load(parameters);

            expList.IsExpanded = true;
        }       
               
        private void btnSelectAttributes_Click(object sender, RoutedEventArgs e)
        {            
            // The attribute browser is built for a named entity, so the name must be present
            // before anything else runs.
            if (!Validate(txtEntityLogicalName, string.IsNullOrEmpty(txtEntityLogicalName.Text) == false, R.ErrorMissingEntityLogicalName)) return;

            try
            {
                // Order matters: connection settings are saved, the dictionary is refreshed from
                // the binder, and only then is the browser created and given that dictionary.
                serverControl.Save();
                LoadAttributeList();

                CrmBrowser crmBrowser = new CrmBrowser(this, txtEntityLogicalName.Text);
                crmBrowser.AttributesList = AttributesList;
                crmBrowser.Owner = (Window)base.ActionWindow;
                crmBrowser.BrowserCancel += new CrmBrowser.CrmBrowserCancel(crmBrowser_BrowserCancel);
                crmBrowser.BrowserHandler += new CrmBrowser.CrmBrowserHandler(Attribute_BrowserHandler);
                crmBrowser.BrowserLoadCtrl += new CrmBrowser.CrmBrowserLoadCtrl(crmBrowser_BroswerLoadPasswords);
                // The browser's session control loads before the dialog shows; its BrowserLoadCtrl
                // callback reloads serverControl through crmBrowser_BroswerLoadPasswords.
                crmBrowser.sessionControl.Load();
                crmBrowser.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure above, including a duplicate key thrown by LoadAttributeList, ends
                // in a message box and no dialog is shown.
                MessageBox.Show(ex.Message);
            }
                   
        }

        private void LoadAttributeList()
        {
            // Cleared first so entries for rows removed from the binder since the last browse do
            // not linger.
            AttributesList.Clear();
            
            foreach (BelveNex.Plugins.Crm.Data.Attribute attribute in Binder.Attribute) 
            {
               ItemConstruct item = new ItemConstruct();
               item.Name = attribute.LogicalName;
               item.Type = attribute.Type;
               item.Value = attribute.Value;
               // Every existing attribute is marked selected; for example, two grid rows give two
               // selected entries.
               item.Selected = true;           
               // Dictionary.Add throws on a repeated or null logical name, so two rows with the
               // same name abort the browse.
               AttributesList.Add(attribute.LogicalName, item);
            }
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
                // Set in finally so the click counts as handled whether the browser opened or
                // threw.
                args.Handled = true;
            }
        }

        private void Entity_BrowserHandler(string result)
        {
            txtEntityLogicalName.Text = result;
        }

        private void crmBrowser_BroswerLoadPasswords(object sender)
        {
            serverControl.Load();
        }

        /// <summary>
        /// The result string is not used; rows come entirely from AttributesList.
        /// </summary>
        private void Attribute_BrowserHandler(string result)
        {            
            // Clearing first leaves the binder holding exactly the non-null dictionary values; for
            // example, three keys with one null value give two attributes.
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
                
        private void crmBrowser_BrowserCancel(object sender)
        {
            (sender as CrmBrowser).Close();
        }
    }
}
