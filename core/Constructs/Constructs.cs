/*
 * Plain settings and result objects passed between the session form, the client and the browser.
 * ServerConstruct and ProxyConstruct say how to reach the server, DiscoverCrmConstruct holds what
 * discovery returned, and ItemConstruct is one listed entity or attribute. They hold no logic;
 * their dictionaries are created with the object, so they are never null unless replaced.
 */
using System.Collections.Generic;

namespace BelveNex.Plugins.Crm.Constructs
{
    /// <summary>
    /// HTTP is the default value; DynamicsCrmClient uses https only for HTTPS.
    /// </summary>
    public enum HttpProtocol
    {
        HTTP,
        HTTPS
    }

    /// <summary>
    /// None is the default, so a new ProxyConstruct means no proxy. Default uses the system proxy,
    /// and Custom uses Server and Port.
    /// </summary>
    public enum ProxyType
    {
        None,
        Default,
        Custom
    }

    /// <summary>
    /// Where and how to reach a CRM server.
    /// </summary>
    public class ServerConstruct
    {
        public HttpProtocol Protocol { get; set; }
        public string ServerAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool IsOffice365 { get; set; }
        public bool AutoDiscover { get; set; }
        public string OrganizationName { get; set; }
        public string DiscoveryUri { get; set; }
        /// <summary>
        /// Used only when AutoDiscover is off; Connect drops its trailing slashes.
        /// </summary>
        public string OrganizationUri { get; set; }
        public string HomeRealmUri { get; set; }
        public string AuthType { get; set; }

        /// <summary>Seconds.</summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Null is read by the client as no proxy.
        /// </summary>
        public ProxyConstruct Proxy { get; set; }
    }

    public class ProxyConstruct
    {
        public ProxyType Type { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// What discovery found: the organizations by unique name with their URIs, and the endpoints.
    /// </summary>
    public class DiscoverCrmConstruct
    {
        public string DiscoveryUri { get; set; }
        public string HomeRealmUri { get; set; }
        public string EndpointType { get; set; }
        /// <summary>
        /// Keys are unique organization names and values their URIs. The default comparer makes
        /// lookups case-sensitive.
        /// </summary>
        public Dictionary<string, string> OrganizationNames { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// An entity or attribute listed by the CRM browser.
    /// </summary>
    public class ItemConstruct
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// GetAllMetadatas fills DisplayName for every row, plus ObjectTypeCode and
        /// PrimaryIdAttribute for entities, or AttributeType and RequiredLevel for attributes.
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
