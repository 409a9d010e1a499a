/*
 * Holds the Create Session pane's connection fields, which mirror ServerConstruct and
 * ProxyConstruct but keep the timeout and the proxy port as text. Load and Save wrap the base
 * class's reading and writing so that both passwords are plain in memory and encrypted in the
 * stored markup. ServerControlBinder inherits all of it for panes that may connect on their own.
 */
using BelveNex.Plugins.Crm.Constructs;
using BelveNex.Plugins.UI.WPF;

namespace BelveNex.Plugins.Crm.Binders.DynamicsCrm
{
    /// <summary>
    /// The Create Session fields; the passwords are kept encrypted in the markup.
    /// </summary>
    public class CreateSessionBinder : ActivityBinder
    {
        public string Name { get; set; }
        public string Notes { get; set; }
        public HttpProtocol Protocol { get; set; }
        public string Server { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string OrganizationName { get; set; }
        public string Session { get; set; }
        public bool IsOffice365 { get; set; }
        /// <summary>
        /// Starts on, so a new pane finds the organization by name through discovery.
        /// </summary>
        public bool AutoDiscover { get; set; } = true;
        public string DiscoveryUri { get; set; }
        public string OrganizationUri { get; set; }
        public string HomeRealmUri { get; set; }
        public string AuthType { get; set; } = "LiveId";
        /// <summary>
        /// Timeout and ProxyPort are kept as text, unlike the int Timeout and Port of the
        /// constructs.
        /// </summary>
        public string Timeout { get; set; } = "120";
        public ProxyType ProxyType { get; set; }
        public bool bUseAuth { get; set; }
        public string ProxyServer { get; set; }
        public string ProxyPort { get; set; } = "808";
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        public bool BrowserMode { get; set; }

        public override void Load(AmlParam param, ActivityPropertyPane pane)
        {
            base.Load(param, pane);
            // base.Load runs first, so the decryption works on the text just read. An empty or
            // missing password is left as is and never reaches Decrypt.
            if (!string.IsNullOrEmpty(Password)) Password = pane.Decrypt(Password);
            if (!string.IsNullOrEmpty(ProxyPassword)) ProxyPassword = pane.Decrypt(ProxyPassword);
        }

        public override void Save(AmlParam param, ActivityPropertyPane pane)
        {
            base.Save(param, pane);
            // base.Save runs first, so these SetAttributeValue calls replace whatever it wrote
            // under Password and ProxyPassword. The properties themselves stay plain after saving,
            // and an empty password is not encrypted, leaving what base.Save wrote.
            if (!string.IsNullOrEmpty(Password)) param.Element.SetAttributeValue("Password", pane.Encrypt(Password));
            if (!string.IsNullOrEmpty(ProxyPassword)) param.Element.SetAttributeValue("ProxyPassword", pane.Encrypt(ProxyPassword));
        }
    }

    /// <summary>
    /// Whether a pane's server control makes a new connection or uses an existing session.
    /// </summary>
    public enum ConnectionType
    {
        NewConnection,
        Session
    }

    public enum QueryType
    {
        Normal,
        Query
    }

    /// <summary>
    /// The server control's fields, under the binder of each pane that has one.
    /// </summary>
    public class ServerControlBinder : CreateSessionBinder
    {
        /// <summary>
        /// Starts as NewConnection, the enum's first value.
        /// </summary>
        public ConnectionType Provider { get; set; }
    }
}
