/*
 * Edits the connection settings of a CRM session, held in a CreateSessionBinder that serves as the
 * control's DataContext. PasswordBox.Password cannot be data-bound in WPF, so Load copies stored
 * passwords from the binder into the password boxes and Save copies them back; Save has to run
 * before the binder's passwords are read. Validate checks required fields through ActivePane,
 * which must be set first, for example by InitBrowserMode. The Discover button asks the server for
 * its endpoints and organizations and fills the advanced fields and OrganizationNames. GetItems
 * validates, builds a ServerConstruct from the fields with GetCrmServer, connects and returns
 * metadata items.
 */
using BelveNex.Plugins.Crm.Actions;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;
using BelveNex.Plugins.Crm.Client;
using BelveNex.Plugins.Crm.Constructs;
using BelveNex.Plugins.UI.WPF;
using BelveNex.Plugins.UI.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BelveNex.Plugins.Crm.UI.Controls
{
    /// <summary>
    /// Interaction logic for SessionControl.xaml
    /// </summary>
    public partial class SessionControl : System.Windows.Controls.UserControl
    {
        #region Properties

        /// <summary>
        /// Dependency property behind ShowProvider, defaulting to true when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty ShowProviderProperty =
           DependencyProperty.Register("ShowProvider", typeof(bool), typeof(ServerControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Dependency property behind BrowserMode, defaulting to false. Validate reads the binder's
        /// BrowserMode, not this property, to decide whether the session name is required.
        /// </summary>
        public static readonly DependencyProperty BrowserModeProperty =
           DependencyProperty.Register("BrowserMode", typeof(bool), typeof(ServerControl), new FrameworkPropertyMetadata(false));
        
        /// <summary>
        /// Organization names
        /// </summary>
        public Dictionary<string, string> OrganizationNames;
        
        /// <summary>
        /// Returns the active property pane
        /// </summary>
        public ActivityPropertyPane ActivePane { get; set; }

        /// <summary>
        /// Returns the action window
        /// </summary>
        public ActionEditor ActionWindow { get; set; }
        
        /// <summary>
        /// Data binder
        /// </summary>
        public new CreateSessionBinder Binder 
        {
            // Returns null when the DataContext is not a CreateSessionBinder, so Load, Save and
            // Validate need a binder set first.
            get { return this.DataContext as CreateSessionBinder; }
            // Setting the binder replaces the DataContext, so any data bindings that inherit it
            // resolve against the new binder.
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Shows provider combo box, aka. mapping
        /// </summary>
        public bool ShowProvider
        {
            get { return (bool)GetValue(ShowProviderProperty); }
            set { SetValue(ShowProviderProperty, value); }
        }

        /// <summary>
        /// BrowserMode property
        /// </summary>
        public bool BrowserMode
        {
            get { return (bool)GetValue(BrowserModeProperty); }
            set { SetValue(BrowserModeProperty, value); }
        }

        #endregion
        #region Constructor

        public SessionControl()
        {
            InitializeComponent();

            // Fills the authentication type list once; Discover later sets its text from the
            // server's endpoint type.
            cmbAuthType.ItemsSource = Core.Utilities.GetAuthTypes();
        }

        #endregion
        #region public void Load(AmlParam p)

        /// <summary>
        /// Copies the stored password into the password box only when it has non-blank text, so a
        /// blank stored value leaves whatever the box already holds.
        /// </summary>
        public void Load(AmlParam p)
        {
            if (!string.IsNullOrWhiteSpace(Binder.Password))
            {
                txtPassword.Password = Binder.Password;
            }

            //proxy
            if(Binder.ProxyType == ProxyType.Custom)
            {
                // The proxy password is copied only for a custom proxy with both a proxy user and
                // a proxy password set; for other proxy types the proxy box keeps its current
                // text.
                if (!string.IsNullOrWhiteSpace(Binder.ProxyUser) && !string.IsNullOrWhiteSpace(Binder.ProxyPassword))
                {
                    txtProxyPassword.Password = Binder.ProxyPassword;
                }
            }
        }

        #region  public void Load()

        /// <summary>
        /// Same steps as Load(AmlParam), for callers that have no parameter to pass.
        /// </summary>
        public void Load()
        {
            if (!string.IsNullOrWhiteSpace(Binder.Password))
            {
                txtPassword.Password = Binder.Password;
            }

            //proxy
            if (Binder.ProxyType == ProxyType.Custom)
            {
                if (!string.IsNullOrWhiteSpace(Binder.ProxyUser) && !string.IsNullOrWhiteSpace(Binder.ProxyPassword))
                {
                    txtProxyPassword.Password = Binder.ProxyPassword;
                }
            }
        }

        #endregion

        #endregion
        #region  public void Save(AmlParam p)

        /// <summary>
        /// Writes the password box back to the binder every time, even when empty, so a cleared box
        /// clears the stored password. The proxy password is written only for a custom proxy whose
        /// binder has bUseAuth set; None and Default leave the stored proxy password as it is.
        /// </summary>
        public void Save(AmlParam p)
        {
            Binder.Password = txtPassword.Password;
            switch (Binder.ProxyType)
            {
                case ProxyType.None:
                    break;
                case ProxyType.Default:
                    break;
                case ProxyType.Custom:
                    if (Binder.bUseAuth)
                    {
                        Binder.ProxyPassword = txtProxyPassword.Password;
                    }
                    break;
            }
        }

        #region public void Save()

        /// <summary>
        /// Same steps as Save(AmlParam), for callers that have no parameter to pass.
        /// </summary>
        public void Save()
        {
            Binder.Password = txtPassword.Password;
            switch (Binder.ProxyType)
            {
                case ProxyType.None:
                    break;
                case ProxyType.Default:
                    break;
                case ProxyType.Custom:
                    if (Binder.bUseAuth)
                    {
                        Binder.ProxyPassword = txtProxyPassword.Password;
                    }
                    break;
            }
        }

        #endregion

        #endregion
        #region  public bool Validate()

        /// <summary>
        /// Validate required fields.  Returns "true" if all required fields are filled in.
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // Holds the server expander's state from before validation; it is put back only when
            // every check passes.
            bool bHadErrors;

            #region Validate Server
            bHadErrors = this.serverExpander.IsExpanded;
            this.serverExpander.IsExpanded = true;
            this.serverExpander.IsExpanded = true;

            // Checks run in a fixed order and stop at the first failure, so one field is reported
            // per call. Each call hands ActivePane.Validate the control, whether the check passed
            // and a resource message, and a false result ends validation.
            if (!this.ActivePane.Validate(this.txtServer, !string.IsNullOrEmpty(this.txtServer.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingServer))
                return false;

            if (!this.ActivePane.Validate(this.txtUsername, !string.IsNullOrEmpty(this.txtUsername.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingUsername))
                return false;

            if (!this.ActivePane.Validate(this.txtPassword, !string.IsNullOrEmpty(this.txtPassword.Password), BelveNex.Resources.Plugins.Crm.R.ErrorMissingPassword))
                return false;

            if (!this.ActivePane.Validate(this.cmbOrganizationName, !string.IsNullOrEmpty(this.cmbOrganizationName.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingOrganizationName))
                return false;
            #endregion          

            #region Validate Advanced
            // The advanced section is opened before its checks so a failing field can be seen; it
            // stays open afterwards, even on success.
            this.advancedExpander.IsExpanded = true;

            // Only an unchecked box (IsChecked false, not null) makes the discovery and
            // organization addresses required.
            if (this.chbAutoDiscover.IsChecked == false)
            {
                if (!this.ActivePane.Validate(this.txtDiscoveryUri, !string.IsNullOrEmpty(this.txtDiscoveryUri.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingDiscoveryUri))
                {
                    this.advancedExpander.IsExpanded = true;
                    return false;
                }

                if (!this.ActivePane.Validate(this.txtOrganizationUri, !string.IsNullOrEmpty(this.txtOrganizationUri.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingOrganizationUri))
                {
                    this.advancedExpander.IsExpanded = true;
                    return false;
                }
            }

            // The timeout only has to be non-empty here; GetCrmServer later converts it with
            // Convert.ToInt32, which throws on text that is not a number.
            if (!this.ActivePane.Validate(this.txtTimeout, !string.IsNullOrEmpty(this.txtTimeout.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingTimeout))
                return false;
           
             //validate proxy
            if (this.cmbProxyType.SelectedIndex == 2)
            {
                if (!this.ActivePane.Validate(this.txtProxyServer, !string.IsNullOrEmpty(this.txtProxyServer.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingProxyServer))
                {
                    return false;
                }

                if (!this.ActivePane.Validate(this.txtProxyPort, !string.IsNullOrEmpty(this.txtProxyPort.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingProxyPort))
                {
                    return false; 
                }

                if (this.chbUseProxyAuth.IsChecked == true)
                {
                    if (!this.ActivePane.Validate(this.txtProxyUsername, !string.IsNullOrEmpty(this.txtProxyUsername.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingProxyUsername))
                    {
                        return false;
                    }

                    if (!this.ActivePane.Validate(this.txtProxyPassword, !string.IsNullOrEmpty(this.txtProxyPassword.Password), BelveNex.Resources.Plugins.Crm.R.ErrorMissingProxyPassword))
                    {
                        return false;
                    }
                }
            }

            #endregion
            // The session name is required only when the binder is not in browser mode.
            if(!Binder.BrowserMode)
            {
                if (!this.ActivePane.Validate(this.txtSession, !string.IsNullOrEmpty(this.txtSession.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingSession))
                    return false;
            }
            #region reset

            // Reached only when all checks pass; any early return leaves the server expander open.
            this.serverExpander.IsExpanded = bHadErrors;

            #endregion

            return true;
        }

        #endregion

        #region ControlEvents
        #region private void btnDiscover_Click

        /// <summary>
        /// Only server, user name and password are checked before discovery; the organization and
        /// addresses are what discovery fills in.
        /// </summary>
        private void btnDiscover_Click(object sender, RoutedEventArgs e)
        {
            if (!this.ActivePane.Validate(this.txtServer, !string.IsNullOrEmpty(this.txtServer.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingServer))
                return;

            if (!this.ActivePane.Validate(this.txtUsername, !string.IsNullOrEmpty(this.txtUsername.Text), BelveNex.Resources.Plugins.Crm.R.ErrorMissingUsername))
                return;

            if (!this.ActivePane.Validate(this.txtPassword, !string.IsNullOrEmpty(this.txtPassword.Password), BelveNex.Resources.Plugins.Crm.R.ErrorMissingPassword))
                return;

            try
            {
                // Wait cursor for the blocking call; the finally block clears the override on
                // every path, including errors.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Built directly from the fields rather than through GetCrmServer, with
                // AutoDiscover forced on and no proxy or organization set, so discovery runs
                // whatever the auto-discover box says.
                ServerConstruct server = new ServerConstruct();
                server.Protocol = (HttpProtocol)this.cmbHttpProtocol.SelectedIndex;
                server.ServerAddress = this.txtServer.Text;
                server.Username = this.txtUsername.Text;
                server.Password = this.txtPassword.Password;
                server.Domain = this.txtDomainName.Text;
                // Office 365 is set only when checked; an unchecked or null box leaves the
                // construct's own default.
                if (this.chbOffice365.IsChecked == true)
                    server.IsOffice365 = true;
                server.AutoDiscover = true;

                // Example: "60" gives a timeout of 60, while empty text or "abc" keeps 120.
                int timeout = 120;

                // Text that doesn't parse keeps the 120 default.
                int parsed;
                if (int.TryParse(txtTimeout.Text, out parsed))
                    timeout = parsed;

                server.Timeout = timeout;

                DiscoverCrmConstruct construct = null;

                // The client is disposed as soon as Discover returns or throws.
                using (DynamicsCrmClient client = new DynamicsCrmClient(server))
                {
                    construct = client.Discover();
                }

                // A null result changes no field.
                if (construct != null)
                {
                    #region Advanced + AuthType

                    txtDiscoveryUri.Text = construct.DiscoveryUri;
                    txtHomeRealmUri.Text = construct.HomeRealmUri;
                    cmbAuthType.Text = construct.EndpointType;

                    #endregion

                    #region Organizations

                    // The dictionary maps organization names, shown as the combo items, to
                    // organization URIs; it is kept so the selection handler can look URIs up
                    // later.
                    this.OrganizationNames = construct.OrganizationNames;
                    this.cmbOrganizationName.ItemsSource = this.OrganizationNames.Keys;

                    //default
                    foreach (string key in this.OrganizationNames.Keys)
                    {
                        // Only the first key is used, as the default selection, and its URI fills
                        // the organization address; the break stops after one pass. With no keys
                        // the previous text stays.
                        this.cmbOrganizationName.Text = key;

                        string organizationUri = string.Empty;
                        this.OrganizationNames.TryGetValue(key, out organizationUri);
                        this.txtOrganizationUri.Text = organizationUri;

                        break;
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message replaces the outer one when it has text, and
                // either is lower-cased before it is shown. Example: an outer error wrapping
                // "Unable to connect" shows "unable to connect".
                string message;

                if (!string.IsNullOrEmpty(ex.Message))
                    message = ex.Message.ToLower();
                else
                    message = string.Empty;

                if (ex.InnerException != null)
                {
                    if (!string.IsNullOrEmpty(ex.InnerException.Message))
                        message = ex.InnerException.Message.ToLower();
                }

                MessageBox.Show(message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        #endregion

        #region private void cmbOrganizationName_SelectionChanged
        
        /// <summary>
        /// Shows the selected organization's URI from OrganizationNames. TryGetValue sets the out
        /// value to null on a miss, and that null is written to the address box.
        /// </summary>
        private void cmbOrganizationName_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.cmbOrganizationName.SelectedIndex >= 0)
            {
                if (this.cmbOrganizationName.SelectedItem != null)
                {
                    string organizationUri = string.Empty;
                    this.OrganizationNames.TryGetValue(this.cmbOrganizationName.SelectedItem.ToString(), out organizationUri);
                    this.txtOrganizationUri.Text = organizationUri;
                }
            } 
        }

        #endregion
        #endregion

        #region Browser Mode

        #region EXPRESSION HIDE ICON
        
        /// <summary>
        /// Turns off the expression builder on the server and address fields for browser mode; the
        /// password, session and proxy fields are not changed here.
        /// </summary>
        private void HideExpressionIcon()
        {
            this.txtServer.IsExpressionBuilderEnabled = false;
            this.txtUsername.IsExpressionBuilderEnabled = false;
            this.txtDomainName.IsExpressionBuilderEnabled = false;
            this.cmbOrganizationName.IsExpressionBuilderEnabled = false;
            this.txtTimeout.IsExpressionBuilderEnabled = false;
            this.txtDiscoveryUri.IsExpressionBuilderEnabled = false;
            this.txtOrganizationUri.IsExpressionBuilderEnabled = false;
            this.txtHomeRealmUri.IsExpressionBuilderEnabled = false;
        }

        #endregion
        #region public void InitBrowserMode(ActivityPropertyPane activityPropertyPane)

        /// <summary>
        /// Sets the pane that Validate, GetItems and the Discover button report through, and opens
        /// the server section.
        /// </summary>
        public void InitBrowserMode(ActivityPropertyPane activityPropertyPane)
        {
            this.ActivePane = activityPropertyPane;
            this.serverExpander.IsExpanded = true;

            HideExpressionIcon();
        }

        #endregion

        #region Get Entity List
        /// <summary>
        /// Get MetadataName list
        /// </summary>
        /// <returns></returns>
        public List<ItemConstruct> GetItems(string entityLogicalName)
        {
            // Starts empty, so a failed validation or any caught error returns an empty list
            // rather than null.
            List<ItemConstruct> items = new List<ItemConstruct>();

            if (this.Validate())
            {
                // Declared outside the try so the finally block can dispose it whether Connect or
                // the metadata call fails.
                CrmClient client = null;

                try
                {
                    // The client is connected before the metadata request is made.
                    ServerConstruct server = GetCrmServer();
                    client = new DynamicsCrmClient(server);
                    client.Connect();

                    #region Entity MetadataName

                    items = client.GetAllMetadatas(entityLogicalName);

                    #endregion
                }
                catch (Exception ex)
                {
                    // Timeout or port text, connection or metadata errors are shown to the user and
                    // an empty list is returned.
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    if (client != null)
                        client.Dispose();
                }
            }

            return items;
        }

        #endregion
        #region public ServerConstruct GetCrmServer()

        public ServerConstruct GetCrmServer()
        {
            // Protocol and proxy type come from their list indexes cast to the enums, so the order
            // of each list's entries must match the enum's values.
            ServerConstruct serverConstruct = new ServerConstruct();
            serverConstruct.Protocol = (HttpProtocol)this.cmbHttpProtocol.SelectedIndex;
            serverConstruct.ServerAddress = this.txtServer.Text;
            serverConstruct.Username = this.txtUsername.Text;
            serverConstruct.Password = this.txtPassword.Password;
            serverConstruct.Domain = this.txtDomainName.Text;
            serverConstruct.OrganizationName = this.cmbOrganizationName.Text;

            // Auto-discovery is on only when the box is checked; when it is off, the discovery,
            // organization and home realm addresses and the authentication type are taken from the
            // fields instead.
            if (this.chbAutoDiscover.IsChecked == true)
            {
                serverConstruct.AutoDiscover = true;
            }

            if (!serverConstruct.AutoDiscover)
            {
                serverConstruct.DiscoveryUri = this.txtDiscoveryUri.Text;
                serverConstruct.OrganizationUri = this.txtOrganizationUri.Text;
                serverConstruct.HomeRealmUri = this.txtHomeRealmUri.Text;
                serverConstruct.AuthType = this.cmbAuthType.Text;
            }

            // Throws FormatException on non-numeric text; GetItems catches it and shows the
            // message.
            serverConstruct.Timeout = Convert.ToInt32(this.txtTimeout.Text);

            //proxy
            ProxyConstruct proxy = new ProxyConstruct();

            proxy.Type = (ProxyType)this.cmbProxyType.SelectedIndex;

            // Proxy server, port and credentials are filled only for a custom proxy; other types
            // carry just the type. The port conversion throws on non-numeric text, as the
            // timeout's does.
            if (proxy.Type == ProxyType.Custom)
            {
                proxy.Server = this.txtProxyServer.Text;
                proxy.Port = Convert.ToInt32(this.txtProxyPort.Text);
                proxy.Username = this.txtProxyUsername.Text;
                proxy.Password = this.txtProxyPassword.Password;
            }

            serverConstruct.Proxy = proxy;

            return serverConstruct;
        }

        #endregion

        #endregion
    }
}
