/*
 * Reaches a Dynamics CRM server over its Web API with the user, domain, proxy and timeout taken
 * from a ServerConstruct. It lists the server's organizations through the discovery endpoint,
 * checks a connection with WhoAmI and reads entity or attribute metadata into ItemConstruct rows.
 * Connect has to run before GetAllMetadatas, because only Connect sets organizationUri, and every
 * metadata request is built on it. Every request goes through Get, which blocks on the call and
 * turns any answer that is not a success into an HttpRequestException with the server's message.
 * One HttpClient is made in the constructor and serves all calls until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using BelveNex.Plugins.Crm.Constructs;

namespace BelveNex.Plugins.Crm.Client
{
    /// <summary>
    /// The Dynamics CRM client over the Web API.
    /// </summary>
    public class DynamicsCrmClient : CrmClient
    {
        /// <summary>
        /// Kept by reference and read again by Discover and Connect, so later changes to Protocol,
        /// ServerAddress or the organization settings reach those calls. The credentials, proxy and
        /// timeout were copied into the handler at construction and do not follow such changes.
        /// </summary>
        private readonly ServerConstruct server;
        private readonly HttpClient http;
        /// <summary>
        /// Base URI of the organization with no trailing slash; it is set only after WhoAmI has
        /// answered, so it stays null on a client whose Connect never succeeded.
        /// </summary>
        private string organizationUri;

        public DynamicsCrmClient(ServerConstruct server)
        {
            this.server = server;
            // The handler sends these credentials when the server answers with an authentication
            // challenge, such as the 401 with a Basic challenge that the test server sends.
            var handler = new HttpClientHandler
            {
                Credentials = new NetworkCredential(server.Username, server.Password, server.Domain)
            };
            // With no proxy set, a new ProxyConstruct is used instead; its Type is the enum's
            // first value, None, so no proxy is used.
            ProxyConstruct proxy = server.Proxy ?? new ProxyConstruct();
            // Default leaves UseProxy on without setting Proxy, so the handler goes through the
            // system proxy; None turns proxies off.
            handler.UseProxy = proxy.Type != ProxyType.None;
            if (proxy.Type == ProxyType.Custom)
            {
                handler.Proxy = new WebProxy(proxy.Server, proxy.Port);
                // Proxy credentials are set only when a proxy user name is given; otherwise the
                // proxy is reached without any.
                if (!string.IsNullOrEmpty(proxy.Username))
                    handler.Proxy.Credentials = new NetworkCredential(proxy.Username, proxy.Password);
            }
            http = new HttpClient(handler);
            // A timeout of zero or less keeps HttpClient's own default of 100 seconds; 120, for
            // example, gives two minutes.
            if (server.Timeout > 0) http.Timeout = TimeSpan.FromSeconds(server.Timeout);
        }

        public override DiscoverCrmConstruct Discover()
        {
            string scheme = server.Protocol == HttpProtocol.HTTPS ? "https" : "http";
            var construct = new DiscoverCrmConstruct
            {
                DiscoveryUri = scheme + "://" + server.ServerAddress + "/api/discovery/v9.0/Instances",
                HomeRealmUri = string.Empty,
                EndpointType = server.IsOffice365 ? "OnlineFederation" : "ActiveDirectory"
            };
            // Each instance's UniqueName keys its Url. A repeated UniqueName keeps the last Url,
            // since the indexer overwrites, and an answer without a value array throws from
            // GetProperty.
            foreach (JsonElement instance in Get(construct.DiscoveryUri).GetProperty("value").EnumerateArray())
                construct.OrganizationNames[instance.GetProperty("UniqueName").GetString()] = instance.GetProperty("Url").GetString();
            return construct;
        }

        public override void Connect()
        {
            // Without AutoDiscover the configured OrganizationUri is used as given and no
            // discovery request is made.
            string uri = server.OrganizationUri;
            // The lookup is case-sensitive because the dictionary has the default comparer, so an
            // OrganizationName of Sales does not find sales; a null name looks up the empty key.
            if (server.AutoDiscover && !Discover().OrganizationNames.TryGetValue(server.OrganizationName ?? string.Empty, out uri))
                throw new InvalidOperationException("The organization '" + server.OrganizationName + "' was not found.");
            uri = uri.TrimEnd('/');
            // WhoAmI only proves that the credentials and the URI work, and its answer is dropped.
            // organizationUri is set after it, so a failed Connect leaves the earlier value in
            // place.
            Get(uri + "/api/data/v9.0/WhoAmI");
            organizationUri = uri;
        }

        public override List<ItemConstruct> GetAllMetadatas(string entityLogicalName)
        {
            // A null or empty name asks for the entity list and any other name asks for that
            // entity's attributes; contact, for example, gives
            // EntityDefinitions(LogicalName='contact')/Attributes.
            bool entities = string.IsNullOrEmpty(entityLogicalName);
            string path = entities ? "EntityDefinitions"
                : "EntityDefinitions(LogicalName='" + Uri.EscapeDataString(entityLogicalName) + "')/Attributes";
            var items = new List<ItemConstruct>();
            foreach (JsonElement row in Get(organizationUri + "/api/data/v9.0/" + path).GetProperty("value").EnumerateArray())
            {
                var item = new ItemConstruct
                {
                    Name = row.GetProperty("LogicalName").GetString(),
                    Description = Label(row, "Description"),
                    Type = entities ? null : row.GetProperty("AttributeType").GetString()
                };
                item.Metadata["DisplayName"] = Label(row, "DisplayName");
                if (entities)
                {
                    // ObjectTypeCode is a JSON number, so ToString gives its raw text, 1 becoming
                    // "1"; GetString would throw on a number.
                    item.Metadata["ObjectTypeCode"] = row.GetProperty("ObjectTypeCode").ToString();
                    item.Metadata["PrimaryIdAttribute"] = row.GetProperty("PrimaryIdAttribute").GetString();
                }
                else
                {
                    // The attribute type is repeated in Metadata so that code reading only
                    // Metadata sees it too.
                    item.Metadata["AttributeType"] = item.Type;
                    // RequiredLevel arrives as an object whose Value holds the level, such as
                    // SystemRequired.
                    item.Metadata["RequiredLevel"] = row.GetProperty("RequiredLevel").GetProperty("Value").GetString();
                }
                items.Add(item);
            }
            return items;
        }

        public override void Dispose()
        {
            // Disposing the HttpClient also disposes the handler it was built with, so the client
            // cannot make requests afterwards.
            http.Dispose();
        }

        /// <summary>
        /// The label's text in the user's language, or empty when the server has none.
        /// </summary>
        private static string Label(JsonElement row, string name)
        {
            // Empty unless the named property and its UserLocalizedLabel are both JSON objects, so
            // a null UserLocalizedLabel gives empty. An object without a Label property throws
            // KeyNotFoundException.
            return row.TryGetProperty(name, out JsonElement label) && label.ValueKind == JsonValueKind.Object
                && label.TryGetProperty("UserLocalizedLabel", out JsonElement localized) && localized.ValueKind == JsonValueKind.Object
                ? localized.GetProperty("Label").GetString() : string.Empty;
        }

        /// <summary>
        /// Gets a JSON answer; any answer that is not a success throws with the server's message.
        /// </summary>
        private JsonElement Get(string uri)
        {
            // The request is made synchronously, blocking the calling thread until the answer and
            // its body are in.
            using (HttpResponseMessage response = http.GetAsync(uri).GetAwaiter().GetResult())
            {
                // The body is read before the status is checked, so a failed answer's error text
                // is at hand for the message.
                string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode) return JsonDocument.Parse(body).RootElement;
                // Fallback message made of the status and the reason, e.g. 404 Not Found, kept
                // when the body holds no error message.
                string message = (int)response.StatusCode + " " + response.ReasonPhrase;
                // A body that is not JSON, lacks error.message or has the wrong kind of value
                // keeps the fallback; any other exception raised while parsing still escapes.
                try
                {
                    message = JsonDocument.Parse(body).RootElement.GetProperty("error").GetProperty("message").GetString();
                }
                catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
                {
                }
                // The status code travels with the exception, so callers can tell a 401 from a
                // 404, as the tests do.
                throw new HttpRequestException(message, null, response.StatusCode);
            }
        }
    }
}
