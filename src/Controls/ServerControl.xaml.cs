/*
 * Holds the connection settings for a CRM server in a WPF control and turns them into a
 * ServerConstruct for discovery and metadata calls. PasswordBox.Password is not a bindable
 * dependency property, so Load copies stored secrets from the binder cast to CreateSessionBinder
 * into the password boxes, and Save copies them back. Validate, btnDiscover_Click and GetItems all
 * report field errors through ActivePane, so that pane must be assigned first, for example by
 * InitBrowserMode. The Discover button fills the discovery URI, realm, auth type and organization
 * fields from a live call. GetItems validates the fields, builds the server with GetCrmServer,
 * connects and returns entity metadata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelveNex.Plugins.Crm.Actions;
using BelveNex.Plugins.Crm.Binders.DynamicsCrm;
using BelveNex.Plugins.Crm.Client;
using BelveNex.Plugins.Crm.Constructs;
using BelveNex.Plugins.Crm.Core;
using BelveNex.Plugins.UI.WPF;
using BelveNex.Resources.Plugins.Crm;

namespace BelveNex.Plugins.Crm.UI.Controls
{
    /// <summary>
    /// Interaction logic for ServerControl.xaml
    /// </summary>
    public partial class ServerControl : UserControl
    {
        /// <summary>
        /// Maps organization names to organization URIs and is filled only by a successful
        /// discovery. cmbOrganizationName lists its keys, and the selection handler reads the URI
        /// back from it, so it stays null until discovery returns a result.
        /// </summary>
        public Dictionary<string, string> OrganizationNames;

        public ServerControl()
        {
            this.InitializeComponent();    
            // The auth type list comes from a shared utility, and btnDiscover_Click later sets
            // this combo's text to the discovered endpoint type.
            cmbAuthType.ItemsSource = (IEnumerable)Core.Utilities.GetAuthTypes();
        }

        /// <summary>
        /// Validate, btnDiscover_Click and GetItems all call this pane directly, so it must be set
        /// before any of them run.
        /// </summary>
        public ActivityPropertyPane ActivePane { get; set; }
        public ActionEditor ActionWindow { get; set; }

        /// <summary>
        /// Typed view of DataContext. The getter yields null when the DataContext is another type,
        /// and the load and save methods cast it further to CreateSessionBinder.
        /// </summary>
        public ServerControlBinder Binder
        {
            get { return this.DataContext as ServerControlBinder; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Copies the stored password into the password box whatever Provider is. The proxy
        /// password is copied only for a Custom proxy that has both a user and a password stored.
        /// </summary>
        public void Load(AmlParam p)
        {
            if (!string.IsNullOrWhiteSpace(((CreateSessionBinder)this.Binder).Password))
            {
                this.txtPassword.Password = ((CreateSessionBinder)this.Binder).Password;
            }
            if (((CreateSessionBinder)this.Binder).ProxyType == ProxyType.Custom)
            {
                if (!string.IsNullOrWhiteSpace(((CreateSessionBinder)this.Binder).ProxyUser) &&
                    !string.IsNullOrWhiteSpace(((CreateSessionBinder)this.Binder).ProxyPassword))
                {
                    this.txtProxyPassword.Password = ((CreateSessionBinder)this.Binder).ProxyPassword;
                }
            }
        }

        /// <summary>
        /// Fills the password boxes only for a new connection. A blank stored value leaves the box
        /// as it is rather than clearing it.
        /// </summary>
        public void Load()
        {
            if (this.Binder.Provider == ConnectionType.NewConnection)
            {
                if (!string.IsNullOrWhiteSpace(((CreateSessionBinder) this.Binder).Password))
                {
                    this.txtPassword.Password = ((CreateSessionBinder) this.Binder).Password;
                }
                if (((CreateSessionBinder) this.Binder).ProxyType == ProxyType.Custom)
                {
                    if (!string.IsNullOrWhiteSpace(((CreateSessionBinder) this.Binder).ProxyUser) &&
                        !string.IsNullOrWhiteSpace(((CreateSessionBinder) this.Binder).ProxyPassword))
                    {
                        this.txtProxyPassword.Password = ((CreateSessionBinder) this.Binder).ProxyPassword;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the password box back to the binder for a new connection, even when the box is
        /// empty. The proxy password is saved only for a Custom proxy with bUseAuth set.
        /// </summary>
        public void Save(AmlParam p)
        {
            if (this.Binder.Provider == ConnectionType.NewConnection)
            {
                ((CreateSessionBinder)this.Binder).Password = this.txtPassword.Password;
                if (((CreateSessionBinder)this.Binder).ProxyType != ProxyType.None)
                {
                    if (((CreateSessionBinder)this.Binder).ProxyType == ProxyType.Custom)
                    {
                        if (((CreateSessionBinder)this.Binder).bUseAuth)
                        {
                            ((CreateSessionBinder)this.Binder).ProxyPassword = this.txtProxyPassword.Password;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same write-back as Save(AmlParam) for a new connection: the password is always saved,
        /// and the proxy password only when the proxy is Custom and bUseAuth is true.
        /// </summary>
        public void Save()
        {
            if (this.Binder.Provider == ConnectionType.NewConnection)
            {
                ((CreateSessionBinder) this.Binder).Password = this.txtPassword.Password;
                if (((CreateSessionBinder) this.Binder).ProxyType != ProxyType.None)
                {
                    if (((CreateSessionBinder) this.Binder).ProxyType == ProxyType.Custom)
                    {
                        if (((CreateSessionBinder) this.Binder).bUseAuth)
                        {
                            ((CreateSessionBinder) this.Binder).ProxyPassword = this.txtProxyPassword.Password;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns false at the first one that fails, so only
        /// one error is flagged per call. A new connection needs server, username, password,
        /// organization and timeout. Discovery and organization URIs are required only when
        /// auto-discover is off, and proxy server and port only for a Custom proxy, plus proxy
        /// credentials when proxy auth is ticked. An existing connection needs only a session. The
        /// saved state of the server expander is restored only on the success path.
        /// </summary>
        public bool Validate()
        {
            //Expand all the containing pieces to validate (otherwise they do not register as dirty/errored from the validation scope)
            bool isExpanded = this.serverExpander.IsExpanded;
            this.serverExpander.IsExpanded = true;
            if (this.Binder.Provider == ConnectionType.NewConnection)
            {

                this.CredentialExpander.IsExpanded = true;
                if (!this.ActivePane.Validate(this.txtServer, (!string.IsNullOrEmpty(this.txtServer.Text)),
                        R.ErrorMissingServer)) return false;
                if (!this.ActivePane.Validate(this.txtUsername, (!string.IsNullOrEmpty(this.txtUsername.Text)),
                        R.ErrorMissingUsername)) return false;
                if (!this.ActivePane.Validate(this.txtPassword, (!string.IsNullOrEmpty(this.txtPassword.Password)),
                        R.ErrorMissingPassword)) return false;
                if (!this.ActivePane.Validate(this.cmbOrganizationName, (!string.IsNullOrEmpty(this.cmbOrganizationName.Text)),
                        R.ErrorMissingOrganizationName)) return false;


                this.advancedExpander.IsExpanded = true;
                if (this.chbAutoDiscover.IsChecked == false)
                {
                    if (!this.ActivePane.Validate(this.txtDiscoveryUri, (!string.IsNullOrEmpty(this.txtDiscoveryUri.Text)),
                            R.ErrorMissingDiscoveryUri))
                    {
                        this.advancedExpander.IsExpanded = true;
                        return false;
                    }
                    if (!this.ActivePane.Validate(this.txtOrganizationUri, (!string.IsNullOrEmpty(this.txtOrganizationUri.Text)),
                            R.ErrorMissingOrganizationUri))
                    {
                        this.advancedExpander.IsExpanded = true;
                        return false;
                    }
                }
                if (!this.ActivePane.Validate(this.txtTimeout, (!string.IsNullOrEmpty(this.txtTimeout.Text)),
                        R.ErrorMissingTimeout)) return false;
                // Compares the combo index with the enum value, so the order of the proxy type
                // items must match ProxyType.
                if (this.cmbProxyType.SelectedIndex == (int)ProxyType.Custom)
                {
                    if (!this.ActivePane.Validate(this.txtProxyServer, (!string.IsNullOrEmpty(this.txtProxyServer.Text)),
                            R.ErrorMissingProxyServer))
                    {
                        return false;
                    }
                    if (!this.ActivePane.Validate(this.txtProxyPort, (!string.IsNullOrEmpty(this.txtProxyPort.Text)),
                            R.ErrorMissingProxyPort))
                    {
                        return false;
                    }
                    if (this.chbUseProxyAuth.IsChecked == true)
                    {
                        if (!this.ActivePane.Validate(this.txtProxyUsername,
                                (!string.IsNullOrEmpty(this.txtProxyUsername.Text)), R.ErrorMissingProxyUsername))
                        {
                            return false;
                        }
                        if (!this.ActivePane.Validate(this.txtProxyPassword,
                                (!string.IsNullOrEmpty(this.txtProxyPassword.Password)), R.ErrorMissingProxyPassword))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                // For any provider other than a new connection, only a session name is checked;
                // the server and proxy fields are ignored.
                if (!this.ActivePane.Validate(this.cmbSession, (!string.IsNullOrEmpty(this.cmbSession.Text)),
                        R.ErrorMissingSession))
                    return false;
            }
            this.serverExpander.IsExpanded = isExpanded;
            return true;
        }

        /// <summary>
        /// Discovery needs only server, username and password, so it can run before an organization
        /// or URIs are known. It builds its own ServerConstruct with AutoDiscover forced on rather
        /// than calling GetCrmServer.
        /// </summary>
        private void btnDiscover_Click(object sender, RoutedEventArgs e)
        {
            if (!this.ActivePane.Validate(this.txtServer, (!String.IsNullOrEmpty(this.txtServer.Text)),
                    R.ErrorMissingServer)) return;
            if (!this.ActivePane.Validate(this.txtUsername, (!String.IsNullOrEmpty(this.txtUsername.Text)),
                    R.ErrorMissingUsername)) return;
            if (!this.ActivePane.Validate(this.txtPassword, (!String.IsNullOrEmpty(this.txtPassword.Password)),
                    R.ErrorMissingPassword)) return;
            try
            {
                // The wait cursor is cleared in the finally block, so it is reset even when
                // discovery throws.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                //Data has been verified, so attempt discovery

                ServerConstruct serverConstruct = new ServerConstruct();
                serverConstruct.Protocol = (HttpProtocol) this.cmbHttpProtocol.SelectedIndex;
                serverConstruct.ServerAddress = this.txtServer.Text;
                serverConstruct.Username = this.txtUsername.Text;
                serverConstruct.Password = this.txtPassword.Password;
                serverConstruct.Domain = this.txtDomainName.Text;
                if (this.chbOffice365.IsChecked == true) serverConstruct.IsOffice365 = true;
                serverConstruct.AutoDiscover = true;
                // Falls back to 120 when the timeout text does not parse. For example, "abc" gives
                // 120 and "30" gives 30, whereas GetCrmServer throws on the same bad text.
                int timeout = 120;
                int parsed;
                if (int.TryParse(this.txtTimeout.Text, out parsed))
                    timeout = parsed;
                serverConstruct.Timeout = timeout;
                DiscoverCrmConstruct discoverCrmConstruct = null;
                // The using block disposes the client as soon as Discover returns, before any
                // results are copied into the fields.
                using (DynamicsCrmClient dynamicsCrmClient = new DynamicsCrmClient(serverConstruct))
                    discoverCrmConstruct = ((CrmClient) dynamicsCrmClient).Discover();
                if (discoverCrmConstruct != null)
                {
                    this.txtDiscoveryUri.Text = discoverCrmConstruct.DiscoveryUri;
                    this.txtHomeRealmUri.Text = discoverCrmConstruct.HomeRealmUri;
                    this.cmbAuthType.Text = discoverCrmConstruct.EndpointType;
                    this.OrganizationNames = discoverCrmConstruct.OrganizationNames;
                    this.cmbOrganizationName.ItemsSource = (IEnumerable)this.OrganizationNames.Keys;
                    // The loop breaks after one pass, so it selects only the first key in
                    // enumeration order and shows that key's URI. An empty dictionary leaves the
                    // name and URI fields unchanged.
                    foreach (string key in this.OrganizationNames.Keys)
                    {
                        this.cmbOrganizationName.Text = key;
                        string empty = string.Empty;
                        this.OrganizationNames.TryGetValue(key, out empty);
                        this.txtOrganizationUri.Text = empty;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A non-empty inner exception message replaces the outer one, and both are
                // lowercased. If both are empty, an empty message box is shown.
                string empty = string.Empty;
                string str;
                if (!string.IsNullOrEmpty(ex.Message))
                    str = ex.Message.ToLower();
                else
                    str = empty;
                if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                    str = ex.InnerException.Message.ToLower();
                MessageBox.Show(str);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Keeps the organization URI in step with the chosen organization by looking the selected
        /// key up in OrganizationNames. A key that is not found makes TryGetValue return null,
        /// which clears the URI box.
        /// </summary>
        private void cmbOrganizationName_SelectionChanged(object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.cmbOrganizationName.SelectedIndex >= 0 && this.cmbOrganizationName.SelectedItem != null)
            {
                string empty = string.Empty;
                this.OrganizationNames.TryGetValue(this.cmbOrganizationName.SelectedItem.ToString(), out empty);
                this.txtOrganizationUri.Text = empty;
            }
        }

        /// <summary>
        /// Turns off the expression builder on the server, credential-name, timeout and URI fields.
        /// The password and proxy fields are left as they are.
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

        /// <summary>
        /// Browser mode sets the pane used by validation, opens the server section and disables
        /// expression entry on the main fields.
        /// </summary>
        public void InitBrowserMode(ActivityPropertyPane activityPropertyPane)
        {
            this.ActivePane = activityPropertyPane;
            this.serverExpander.IsExpanded = true;
            this.HideExpressionIcon();
        }

        /// <summary>
        /// An empty list means either validation failed, or the timeout or port text or the server
        /// call threw. In the second case the message has already been shown.
        /// </summary>
        public List<ItemConstruct> GetItems(string entityLogicalName)
        {
            // Stays empty, and is returned as is, when Validate fails.
            List<ItemConstruct> constructs = new List<ItemConstruct>();
            if (this.Validate())
            {
                CrmClient crmClient = null;
                try
                {
                    // GetCrmServer runs inside the try block, so a FormatException from the
                    // timeout or port text is shown as a message instead of escaping.
                    ServerConstruct crmServer = this.GetCrmServer();
                    crmClient = new DynamicsCrmClient(crmServer);
                    crmClient.Connect();
                    constructs = crmClient.GetAllMetadatas(entityLogicalName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // The client is disposed whether Connect or GetAllMetadatas succeeds or
                    // throws.
                    if (crmClient != null)
                        crmClient.Dispose();
                }
            }
            return constructs;
        }

        /// <summary>
        /// Reads every value straight from the controls, not from the binder, so unsaved edits are
        /// included. The manual discovery URI, organization URI, home realm and auth type are set
        /// only when auto-discover is unchecked.
        /// </summary>
        public ServerConstruct GetCrmServer()
        {
            ServerConstruct serverConstruct = new ServerConstruct();
            // The protocol is cast from the combo index, so the combo item order must match
            // HttpProtocol.
            serverConstruct.Protocol = (HttpProtocol)this.cmbHttpProtocol.SelectedIndex;
            serverConstruct.ServerAddress = this.txtServer.Text;
            serverConstruct.Username = this.txtUsername.Text;
            serverConstruct.Password = this.txtPassword.Password;
            serverConstruct.Domain = this.txtDomainName.Text;
            serverConstruct.OrganizationName = this.cmbOrganizationName.Text;
            if (this.chbAutoDiscover.IsChecked == true)
                serverConstruct.AutoDiscover = true;
            if (!serverConstruct.AutoDiscover)
            {
                serverConstruct.DiscoveryUri = this.txtDiscoveryUri.Text;
                serverConstruct.OrganizationUri = this.txtOrganizationUri.Text;
                serverConstruct.HomeRealmUri = this.txtHomeRealmUri.Text;
                serverConstruct.AuthType = this.cmbAuthType.Text;
            }
            // Non-numeric text throws a FormatException here. For example, "120" gives 120, but
            // "2m" throws.
            serverConstruct.Timeout = Convert.ToInt32(this.txtTimeout.Text);
            ProxyConstruct proxyConstruct = new ProxyConstruct();
            proxyConstruct.Type = (ProxyType)this.cmbProxyType.SelectedIndex;
            // Server, port and credentials are filled only for a Custom proxy. Other types carry
            // just the Type value.
            if (proxyConstruct.Type == ProxyType.Custom)
            {
                proxyConstruct.Server = this.txtProxyServer.Text;
                proxyConstruct.Port = Convert.ToInt32(this.txtProxyPort.Text);
                proxyConstruct.Username = this.txtProxyUsername.Text;
                proxyConstruct.Password = this.txtProxyPassword.Password;
            }
            serverConstruct.Proxy = proxyConstruct;
            return serverConstruct;
        }
    }
}
