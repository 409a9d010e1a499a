/*
 * Runs a window where the user picks CRM items from a saved connection and hands the choice back
 * to its owner through events. Saved connections are subkeys under a per-user registry path. Each
 * holds an encrypted markup string under "Tagline", which is decrypted, turned into a parameter
 * and loaded into the embedded session control before items are fetched. The item list is bound
 * through a sorted view over an observable collection, so refilling the collection refreshes the
 * list. Tab 0 browses and tab 1 edits a connection; the column buttons and top-left panel are
 * toggled to match. Window size is restored at start and written back on closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using BelveNex.Resources.Plugins.Crm;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;
using BelveNex.Plugins.Crm.Constructs;
using BelveNex.Utilities.v11;
using BelveNex.Plugins.UI.WPF;
using BelveNex.Plugins;

namespace BelveNex.Plugins.Crm.UI.Controls
{
    /// <summary>
    /// Interaction logic for CrmBrowser.xaml
    /// </summary>
    public partial class CrmBrowser : Window 
    {
        #region Constructors and Destructors
        public CrmBrowser(ActivityPropertyPane activityPane, String entityLogicalName)
        {
            // Init runs before ActivityPane and Entity are assigned, so it receives the pane as a
            // parameter and must not read those properties.
            InitializeComponent();
            Init(activityPane);
            ActivityPane = activityPane;
            Entity = entityLogicalName;
            // A non-empty entity name means the items' Selected flags decide the result (see
            // CrmBrowserData); in that case firstColumns is set to width 50.
            if (!String.IsNullOrEmpty(Entity)) firstColumns.Width = 50;
            sessionControl.ActivePane = ActivityPane;
            // The binder is created here, after Init has already called InitBrowserMode. The
            // connect and edit handlers set BrowserMode again after each Binder.Load.
            sessionControl.Binder = new CreateSessionBinder();
            sessionControl.Binder.BrowserMode = true;
        }
        #endregion Constructors and Destructors

        #region Delegates
        public delegate void CrmBrowserCancel(object sender);

        /// <summary>
        /// Receives the selection text: one item name, or several names sorted and joined by
        /// commas.
        /// </summary>
        public delegate void CrmBrowserHandler(String result);

        public delegate void CrmBrowserLoadCtrl(object sender);
        #endregion Delegates

        #region Public Events

        /// <summary>
        /// Raised through SendCrmBrowserData once a valid selection is confirmed.
        /// </summary>
        public event CrmBrowserHandler BrowserHandler;

        /// <summary>
        /// Raised both after a selection has been delivered and when Cancel is clicked, so the
        /// event alone does not tell the two cases apart.
        /// </summary>
        public event CrmBrowserCancel BrowserCancel;

        /// <summary>
        /// Raised after a connection has been validated and saved.
        /// </summary>
        public event CrmBrowserLoadCtrl BrowserLoadCtrl;
        #endregion Public Events

        #region Properties

        private ActivityPropertyPane ActivityPane { get; set; }

        private String Entity { get; set; }

        /// <summary>
        /// Backing store for the list view. Init binds it through a CollectionViewSource sorted by
        /// Name, so rows show in ascending name order whatever order GetItems returns.
        /// </summary>
        private ObservableCollection<ItemConstruct> CrmDataCollection =
            new ObservableCollection<ItemConstruct>();

        /// <summary>
        /// Optional and set by the caller, keyed by item name. When not null, CrmBrowserData
        /// rebuilds it from the selected items on each confirmation. GetCrmDocumentsList uses it to
        /// re-check items and restore their Value when the list reloads.
        /// </summary>
        public Dictionary<string, ItemConstruct> AttributesList { get; set; }
        #endregion Properties

        #region Public methods

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void SendCrmBrowserData(String result)
        {
            if (BrowserHandler != null)
            {
                BrowserHandler(result);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Order matters here. The binding is set up while the collection is still empty, and the
        /// list panel stays disabled until a connection is made. The combo is filled and its first
        /// entry selected, which fires cboConnections_SelectionChanged to enable Edit and Delete.
        /// Only then is the stored window size applied.
        /// </summary>
        private void Init(ActivityPropertyPane activityPane)
        {
            CollectionViewSource contactsSource = new CollectionViewSource();
            contactsSource.Source = CrmDataCollection;
            Binding myBinding = new Binding();
            myBinding.Source = contactsSource;
            BindingOperations.SetBinding(crmItemList, SortableListView.ItemsSourceProperty, myBinding);
            // The sort description is added after the binding is set; the view applies it to
            // everything added later.
            contactsSource.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            this.listViewPanel.IsEnabled = false;
            GetSiteNames();
            if (cboConnections.Items.Count > 0)
            {
                cboConnections.SelectedIndex = 0;
            }
            SetHeightAndWidth();
            this.sessionControl.InitBrowserMode(activityPane);
        }

        /// <summary>
        /// Writes the current window size to the connection root key, opened writable and created
        /// when absent. Window_Closing calls it so that SetHeightAndWidth can restore the size next
        /// time.
        /// </summary>
        private void GetHeightAndWidth()
        {
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(InfoManager.GetCRMConnectionRegistryPath(), true);
            if (reg == null)
            {
                reg = Registry.CurrentUser.CreateSubKey(InfoManager.GetCRMConnectionRegistryPath());
            }
            reg.SetValue("Height", this.Height);
            reg.SetValue("Width", this.Width);
            reg.Close();
        }

        private void SetHeightAndWidth()
        {
            // SetValue stores a double as its string form, so both values are read back through
            // ToString and converted. If either value is missing, the window keeps the size set in
            // its markup.
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(InfoManager.GetCRMConnectionRegistryPath());
            if (reg == null)
            {
                reg = Registry.CurrentUser.CreateSubKey(InfoManager.GetCRMConnectionRegistryPath());
            }
            object height = reg.GetValue("Height");
            object width = reg.GetValue("Width");
            reg.Close();
            if (height != null && width != null)
            {
                double h = Convert.ToDouble(height.ToString());
                double w = Convert.ToDouble(width.ToString());
                this.Height = h;
                this.Width = w;
            }
        }

        /// <summary>
        /// Each subkey under the connection path is one saved connection. Its name is what the
        /// combo shows and what GetCrmTagline appends to the path. Creating the root key when
        /// absent makes a first run yield an empty list instead of a null key.
        /// </summary>
        private void GetSiteNames()
        {
            cboConnections.Items.Clear();
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(InfoManager.GetCRMConnectionRegistryPath());
            if (reg == null)
            {
                reg = Registry.CurrentUser.CreateSubKey(InfoManager.GetCRMConnectionRegistryPath());
            }
            foreach (String name in reg.GetSubKeyNames())
            {
                cboConnections.Items.Add(name);
            }
            reg.Close();
        }

        private void CrmBrowserData()
        {
            try
            {
                if (String.IsNullOrEmpty(Entity))
                {
                    // Without an entity the highlighted row is the result. Exactly one row must be
                    // selected; otherwise the user is warned and no event is raised.
                    if (crmItemList.SelectedItems.Count == 1)
                    {
                        var item = crmItemList.SelectedItems[0] as ItemConstruct;
                        SendCrmBrowserData(item.Name);
                        if (BrowserCancel != null)
                        {
                            BrowserCancel(this);
                        }
                    }
                    else
                    {
                        MessageBox.Show(R.MsgSelectName, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                else
                {
                    // With an entity, each item's Selected flag decides, not the list's highlight.
                    // The loop walks the whole collection, so items hidden by the filter still
                    // count.
                    List<String> selectedDocs = new List<string>();
                    if (AttributesList != null)
                    {
                        // Cleared first so the dictionary ends up holding only the current choice.
                        AttributesList.Clear();
                    }
                    foreach (ItemConstruct item in CrmDataCollection)
                    {
                        if (item.Selected)
                        {
                            selectedDocs.Add(item.Name);
                            if (AttributesList!=null)
                            {
                                // Two items with the same name both reach the result string, but
                                // only the first is stored in the dictionary.
                                if (!AttributesList.ContainsKey(item.Name))
                                {
                                    AttributesList.Add(item.Name,item);
                                }
                            }
                        }
                    }
                    if (selectedDocs.Count > 0)
                    {
                        // Example: if "Beta" and "Alpha" are selected, the result becomes
                        // "Alpha,Beta".
                        selectedDocs.Sort();
                        String result = string.Join(",", selectedDocs.ToArray());
                        SendCrmBrowserData(result);
                        if (BrowserCancel != null)
                        {
                            BrowserCancel(this);
                        }
                    }
                    else
                    {
                        MessageBox.Show(R.MsgSelectName, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the result, such as a row that is not an
                // ItemConstruct, is shown as a message instead of being thrown.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refills the list from the session control for the current Entity. The clear and the add
        /// loop both flow straight into the bound view.
        /// </summary>
        private void GetCrmDocumentsList()
        {
            CrmDataCollection.Clear();
            
            foreach (ItemConstruct item in sessionControl.GetItems(Entity))
            {
                if (AttributesList!=null)
                {
                    //we are refreshing the list as the selected connection changes
                    if (AttributesList.ContainsKey(item.Name))
                    {
                        // Example: if AttributesList holds "Name" with Value "x", a freshly
                        // fetched "Name" item comes back checked with Value "x", replacing the
                        // value it was fetched with.
                        item.Selected = true;
                        item.Value = AttributesList[item.Name].Value;
                    }
                }
                CrmDataCollection.Add(item);
            }
        }

        /// <summary>
        /// Reads the markup of the connection named in the combo. It returns an empty string when
        /// the value is absent and decrypts only non-blank text.
        /// </summary>
        private String GetCrmTagline()
        {
            String tagline;
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(InfoManager.GetCRMConnectionRegistryPath() + cboConnections.Text);
            if (reg == null)
            {
                reg = Registry.CurrentUser.CreateSubKey(InfoManager.GetCRMConnectionRegistryPath() + cboConnections.Text);
            }
            if (reg.GetValue("Tagline") != null) 
                 tagline = (String)reg.GetValue("Tagline");
            else
                tagline = String.Empty;
            reg.Close();
            if (!String.IsNullOrWhiteSpace(tagline)) 
                tagline = ActivityPane.Decrypt(tagline);
            return tagline;
        }

        /// <summary>
        /// The key name comes from the session form's name box, not the combo, so saving under a
        /// new name creates a new connection subkey. Blank markup is stored unencrypted.
        /// </summary>
        private void SaveCRMTagline(String tagline)
        {
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(InfoManager.GetCRMConnectionRegistryPath() + sessionControl.txtName.Text, true);
            if (reg == null)
            {
                reg = Registry.CurrentUser.CreateSubKey(InfoManager.GetCRMConnectionRegistryPath() + sessionControl.txtName.Text);
            }
            if (!String.IsNullOrWhiteSpace(tagline)) 
                tagline = ActivityPane.Encrypt(tagline);
            reg.SetValue("Tagline", tagline);
            reg.Close();
        }

        /// <summary>
        /// Enables or disables the new, edit and delete controls together.
        /// </summary>
        private void ChangeColumnState(Boolean enabled)
        {
            newColumn.IsEnabled = enabled;
            editColumn.IsEnabled = enabled;
            deleteColumn.IsEnabled = enabled;
        }

        private void ChangeTabView()
        {
            // Setting SelectedIndex to 1 fires tabctrlFill_SelectionChanged, which also disables
            // spTopLeft.
            ChangeColumnState(false);
            saveButtonPanel.Visibility = Visibility.Visible;
            tabctrlFill.SelectedIndex = 1;
        }

        #endregion Private Methods


        #region Events

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only saves the window size; closing itself is never cancelled here.
            GetHeightAndWidth();
        }

        private void crmItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Select is enabled only for a single highlighted row. With zero or several rows, the
            // metadata table and description keep whatever the last single selection put there.
            if (crmItemList.SelectedItems.Count == 1)
            {
                btnSelect.IsEnabled = true;
                var crmItem = crmItemList.SelectedItems[0] as ItemConstruct;
                // Old rows are removed so each selection shows only that item's metadata: one
                // caption row, then one row per metadata key.
                metadataTable.RowGroups.Clear();
                //build metadata view
                TableRowGroup newGroup = new TableRowGroup();
                TableRow buildCaption = new TableRow();
                TableCell caption1 = new TableCell(new Paragraph(new Run(R.Metadata) { TextDecorations = TextDecorations.Underline, FontSize = 16 }));
                TableCell caption2 = new TableCell(new Paragraph(new Run(R.Value1) { TextDecorations = TextDecorations.Underline, FontSize = 16 }));
                buildCaption.Cells.Add(caption1);
                buildCaption.Cells.Add(caption2);

                newGroup.Rows.Add(buildCaption);

                foreach (String key in crmItem.Metadata.Keys)
                {
                    TableRow trow = new TableRow();
                    TableCell cell1 = new TableCell(new Paragraph(new Run(key)));
                    TableCell cell2 = new TableCell(new Paragraph(new Run(crmItem.Metadata[key])));

                    trow.Cells.Add(cell1);
                    trow.Cells.Add(cell2);
                    newGroup.Rows.Add(trow);
                }
                metadataTable.RowGroups.Add(newGroup);
                txtDesc.Text = crmItem.Description;
            }
            else
            {
                btnSelect.IsEnabled = false;
            }
        }

        private void crmItemList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CrmBrowserData();
        }

        private void cboConnections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Edit and Delete act on the combo entry, so they are usable only while an entry is
            // selected.
            if (cboConnections.SelectedIndex > -1)
            {
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;
            }
            else
            {
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
            }
        }

        private void lnkConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is cleared in the finally block, whether the connection succeeds
                // or fails.
                Mouse.OverrideCursor = Cursors.Wait;
                if (!String.IsNullOrEmpty(cboConnections.Text))
                {
                    txtConnect.Visibility = Visibility.Collapsed;
                    btnNew.IsEnabled = false;
                    listViewPanel.IsEnabled = true;
                    // If the stored markup is empty, the loading step is skipped and items are
                    // fetched with whatever the session form already holds.
                    String markup = GetCrmTagline();
                    if (!String.IsNullOrEmpty(markup))
                    {
                        // The form is reset before loading so fields missing from the markup do
                        // not keep values from a previous connection.
                        CleanUp();
                        AmlParam test = AmPluginComponent.CreateParam(markup);
                        sessionControl.Binder.Load(test, ActivityPane);
                        sessionControl.Binder.BrowserMode = true;
                        sessionControl.Load(test);
                    }
                    GetCrmDocumentsList();
                    
                    txtDisconnect.Visibility = Visibility.Visible;
                }
                else
                {
                    MessageBox.Show(R.MsgSelectConnection);
                }
            }
            catch (Exception ex)
            {
                // Failure restores the disconnected state; the handler ignores its arguments, so
                // nulls are acceptable.
                lnkDisconnect_Click(null,null);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Only the controls are reset; the item list keeps its contents but cannot be used while
        /// the panel is disabled.
        /// </summary>
        private void lnkDisconnect_Click(object sender, RoutedEventArgs e)
        {
            btnNew.IsEnabled = true;
            txtDisconnect.Visibility = Visibility.Collapsed;
            txtConnect.Visibility = Visibility.Visible;
            listViewPanel.IsEnabled = false;
        }

        private void tabctrlFill_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The edit tab (index 1) locks the connection picker and column buttons; any other tab
            // unlocks them.
            if (tabctrlFill.SelectedIndex == 1)
            {
                spTopLeft.IsEnabled = false;
                ChangeColumnState(false);
            }
            else
            {
                spTopLeft.IsEnabled = true;
                ChangeColumnState(true);
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            AmlParam test = AmPluginComponent.CreateParam(ActivityPane.Info);
            sessionControl.Binder.BrowserMode = true;
            // Opens an empty form on the edit tab for a new connection.
            CleanUp();
            ChangeTabView();
        }

        private void CleanUp()
        {
            // Defaults for a new form: first protocol, "LiveId" authentication, timeout "120",
            // proxy port "808", first proxy type, and every other field blank.
            sessionControl.cmbHttpProtocol.SelectedIndex = 0;
            sessionControl.cmbAuthType.Text = "LiveId";
            sessionControl.txtTimeout.Text = "120";
            sessionControl.txtProxyPort.Text = "808";
            sessionControl.txtName.Text = String.Empty;
            sessionControl.txtNotes.Text = String.Empty;
            sessionControl.txtServer.Text = String.Empty;
            sessionControl.txtUsername.Text = String.Empty;
            sessionControl.txtPassword.Password = String.Empty;
            sessionControl.txtDomainName.Text = String.Empty;
            sessionControl.cmbOrganizationName.Text = String.Empty;
            sessionControl.txtDiscoveryUri.Text = String.Empty;
            sessionControl.txtOrganizationUri.Text = String.Empty;
            sessionControl.txtHomeRealmUri.Text = String.Empty;
            sessionControl.cmbProxyType.SelectedIndex = 0;
            sessionControl.txtProxyServer.Text = String.Empty;
            sessionControl.txtProxyUsername.Text = String.Empty;
            sessionControl.txtProxyPassword.Password = String.Empty;
            sessionControl.txtPassword.Password = String.Empty; 
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Loads the selected connection into the form for editing. If no markup is stored, the
            // form keeps its current contents but the tab still switches.
            String markup = GetCrmTagline();
            if (!String.IsNullOrEmpty(markup))
            {
                AmlParam test = AmPluginComponent.CreateParam(markup);
                CleanUp();
                sessionControl.Binder.Load(test, ActivityPane);
                sessionControl.Binder.BrowserMode = true;
                sessionControl.Load(test);
            }
            ChangeTabView();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The key is closed before DeleteSubKeyTree removes the connection and all of its
            // values. The combo is then refilled and the first remaining entry selected.
            RegistryKey reg = Registry.CurrentUser.OpenSubKey(InfoManager.GetCRMConnectionRegistryPath() + cboConnections.Text);
            if (reg != null)
            {
                reg.Close();
                Registry.CurrentUser.DeleteSubKeyTree(InfoManager.GetCRMConnectionRegistryPath() + cboConnections.Text);
            }
            GetSiteNames();
            if (cboConnections.Items.Count > 0)
            {
                cboConnections.SelectedIndex = 0;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is saved and the edit tab stays open unless the session form validates.
            bool isValid = sessionControl.Validate();
            if (isValid)
            {
                // The session control writes its fields into the parameter and the binder adds its
                // own part. The resulting markup is then encrypted and stored under the form's
                // name.
                AmlParam test = AmPluginComponent.CreateParam(ActivityPane.Info);
                sessionControl.Save(test);
                sessionControl.Binder.Save(test, ActivityPane);
                SaveCRMTagline(test.Markup);
                ChangeColumnState(true);
                saveButtonPanel.Visibility = Visibility.Collapsed;
                tabctrlFill.SelectedIndex = 0;
                GetSiteNames();
                if (cboConnections.Items.Count > 0)
                {
                    // Items are plain strings, so the saved name must match a subkey name exactly
                    // to be reselected; if it does not match, the current selection is kept.
                    Int32 index = cboConnections.Items.IndexOf(sessionControl.txtName.Text);
                    if (index >= 0)
                    {
                        cboConnections.SelectedIndex = index;
                    }
                }
                if (BrowserLoadCtrl != null)
                {
                    BrowserLoadCtrl(this);
                }
            }

        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Leaves the edit tab without saving; the form keeps whatever was typed.
            ChangeColumnState(true);
            saveButtonPanel.Visibility = Visibility.Collapsed;
            tabctrlFill.SelectedIndex = 0;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Delivers no result; it only raises the cancel event.
            if (BrowserCancel != null)
            {
                BrowserCancel(this);
            }
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            CrmBrowserData();
        }
 

        private void txtFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Builds a case-insensitive substring filter, replaced on every keystroke. An empty
            // filter matches everything because IndexOf of an empty string is 0. Example: "acc"
            // keeps "Account".
            String filter = txtFilter.Text.Trim().ToLower();
            crmItemList.Items.Filter = item =>
            {
                Boolean showItem = true;
                string i = (item as ItemConstruct).Name.ToLower();
                if (i != null)
                {
                    if (i.IndexOf(filter) < 0)
                        showItem = false;
                }
                else
                    showItem = false;
                return showItem;
            };
            // The toggle button shows whether a filter is active.
            if (String.IsNullOrEmpty(txtFilter.Text.Trim()))
            {
                btnFilter.IsChecked = false;
            }
            else
            {
                btnFilter.IsChecked = true;
            }
        }

        private void txtFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Clearing the text fires txtFilter_TextChanged, which resets the filter and
                // unchecks the toggle. Marking the key handled keeps Escape from reaching the
                // window.
                txtFilter.Clear();
                if (crmItemList.Items.Count > 0)
                {
                    crmItemList.SelectedIndex = 0;
                }
                e.Handled = true;
            }
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            // The toggle acts as a clear button. Because a click would otherwise flip it on, it is
            // forced back to unchecked.
            txtFilter.Clear();
            btnFilter.IsChecked = false;
            if (crmItemList.Items.Count>0)
            {
                crmItemList.SelectedIndex = 0;
            }
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Help is shown by the activity pane, using a fixed numeric argument.
            ActivityPane.DisplayBrowserHelp(4002000);
        }

        #endregion

    }

    /// <summary>
    /// Adds nothing to ObservableCollection&lt;String&gt;; it only gives the string-typed
    /// collection its own name.
    /// </summary>
    public class StringCollection : ObservableCollection<String>
    {

    }
}
