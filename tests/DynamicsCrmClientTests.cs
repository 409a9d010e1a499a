/*
 * Runs DynamicsCrmClient against the test CRM server that CrmServerFixture starts on a free
 * loopback port and that reads from crmdata.json. The tests check discovery, connection, entity
 * and attribute listing and how failures surface. Through IClassFixture, one fixture, and so one
 * server, is shared by every test in the class. The expected names and values come from the data
 * file, so changing that file changes what these tests must find.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using BelveNex.Plugins.Crm.Client;
using BelveNex.Plugins.Crm.Constructs;
using Xunit;

namespace BelveNex.Plugins.Crm.Tests
{
    /// <summary>
    /// The stand-in CRM server on a free loopback port, for the whole class.
    /// </summary>
    public sealed class CrmServerFixture : IDisposable
    {
        private readonly HttpListener listener;

        public CrmServerFixture()
        {
            // Port 0 asks the operating system for a free port; the probe is stopped so that the
            // server's listener can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener = CrmServer.Server.Start(Port, Path.Combine(AppContext.BaseDirectory, "crmdata.json"));
        }

        public int Port { get; }

        public void Dispose()
        {
            // Closing the listener makes the server's pending GetContextAsync throw, which ends
            // its accept loop.
            listener.Close();
        }
    }

    public class DynamicsCrmClientTests : IClassFixture<CrmServerFixture>
    {
        private readonly CrmServerFixture server;

        public DynamicsCrmClientTests(CrmServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Same host and port as ServerAddress, so URIs that the server builds for organizations
        /// start with it.
        /// </summary>
        private string Address => "http://127.0.0.1:" + server.Port;

        /// <summary>A server as the session form gives it after Discover, with auto discovery on.</summary>
        private ServerConstruct Server(string password = "Pass@word1", string organization = "contoso")
        {
            return new ServerConstruct
            {
                Protocol = HttpProtocol.HTTP,
                ServerAddress = "127.0.0.1:" + server.Port,
                Username = "admin",
                Password = password,
                Domain = "CORP",
                OrganizationName = organization,
                AutoDiscover = true,
                Timeout = 30,
                Proxy = new ProxyConstruct { Type = ProxyType.None }
            };
        }

        [Fact]
        public void DiscoverListsTheOrganizationsAndTheEndpoints()
        {
            ServerConstruct onPremises = Server();
            ServerConstruct online = Server();
            online.IsOffice365 = true;

            DiscoverCrmConstruct discovered;
            // The first client is called through the CrmClient base type; the second client is
            // used only to show that IsOffice365 switches the endpoint type.
            using (var client = new DynamicsCrmClient(onPremises)) discovered = ((CrmClient)client).Discover();
            using (var client = new DynamicsCrmClient(online)) Assert.Equal("OnlineFederation", client.Discover().EndpointType);

            Assert.Equal(Address + "/api/discovery/v9.0/Instances", discovered.DiscoveryUri);
            Assert.Equal("ActiveDirectory", discovered.EndpointType);
            // HomeRealmUri is always empty, whatever the server returns.
            Assert.Equal(string.Empty, discovered.HomeRealmUri);
            // The data file holds exactly two organizations, each reached under this server's
            // address plus its name.
            Assert.Equal(2, discovered.OrganizationNames.Count);
            Assert.Equal(Address + "/contoso", discovered.OrganizationNames["contoso"]);
            Assert.Equal(Address + "/fabrikam", discovered.OrganizationNames["fabrikam"]);
        }

        [Fact]
        public void ConnectThenListTheEntities()
        {
            using (CrmClient client = new DynamicsCrmClient(Server()))
            {
                client.Connect();
                // An empty name asks for the entity list rather than attributes.
                var entities = client.GetAllMetadatas(string.Empty);

                Assert.Equal(new[] { "account", "contact", "incident" }, entities.Select(e => e.Name));
                ItemConstruct account = entities[0];
                Assert.Equal("Business that represents a customer or potential customer.", account.Description);
                Assert.Equal("Account", account.Metadata["DisplayName"]);
                // ObjectTypeCode comes back as text, read from the JSON number's raw form.
                Assert.Equal("1", account.Metadata["ObjectTypeCode"]);
                Assert.Equal("accountid", account.Metadata["PrimaryIdAttribute"]);
            }
        }

        [Fact]
        public void ListOneEntitysAttributesWithTheirTypes()
        {
            using (CrmClient client = new DynamicsCrmClient(Server()))
            {
                client.Connect();
                var attributes = client.GetAllMetadatas("contact");

                // Attributes come back in the data file's order, each with its AttributeType as
                // Type.
                Assert.Equal(new[] { "contactid", "fullname", "birthdate", "donotemail" }, attributes.Select(a => a.Name));
                Assert.Equal(new[] { "Uniqueidentifier", "String", "DateTime", "Boolean" }, attributes.Select(a => a.Type));
                // Every type returned must also appear in the list that
                // Core.Utilities.GetAttributeTypes gives.
                Assert.All(attributes, a => Assert.Contains(a.Type, Core.Utilities.GetAttributeTypes()));
                Assert.Equal("Birthday", attributes[2].Metadata["DisplayName"]);
                Assert.Equal("SystemRequired", attributes[0].Metadata["RequiredLevel"]);
            }
        }

        [Fact]
        public void WithoutAutoDiscoverTheOrganizationUriIsUsed()
        {
            // The organization name is empty to show that it is not looked at when AutoDiscover is
            // off.
            ServerConstruct fabrikam = Server(organization: string.Empty);
            fabrikam.AutoDiscover = false;
            fabrikam.OrganizationUri = Address + "/fabrikam";
            using (CrmClient client = new DynamicsCrmClient(fabrikam))
            {
                client.Connect();
                // The organization at that URI has exactly one entity in the data file.
                Assert.Equal("lead", Assert.Single(client.GetAllMetadatas(string.Empty)).Name);
            }
        }

        [Fact]
        public void FailuresCarryTheirMessage()
        {
            // With a wrong password the server answers 401 to the discovery request, so Connect
            // fails before WhoAmI and the status code reaches the exception.
            using (CrmClient client = new DynamicsCrmClient(Server(password: "wrong")))
                Assert.Equal(HttpStatusCode.Unauthorized, Assert.Throws<HttpRequestException>(() => client.Connect()).StatusCode);

            // An organization name missing from discovery fails in Connect's own lookup, with no
            // request to the organization.
            using (CrmClient client = new DynamicsCrmClient(Server(organization: "northwind")))
                Assert.Equal("The organization 'northwind' was not found.", Assert.Throws<InvalidOperationException>(() => client.Connect()).Message);

            ServerConstruct unknown = Server();
            unknown.AutoDiscover = false;
            unknown.OrganizationUri = Address + "/northwind";
            // With AutoDiscover off the URI goes straight to WhoAmI, so the server's 404 message
            // becomes the exception's message.
            using (CrmClient client = new DynamicsCrmClient(unknown))
                Assert.Equal("The organization 'northwind' does not exist.", Assert.Throws<HttpRequestException>(() => client.Connect()).Message);

            using (CrmClient client = new DynamicsCrmClient(Server()))
            {
                client.Connect();
                // An unknown entity gives a 404 whose message and status come from the server's
                // answer.
                var failure = Assert.Throws<HttpRequestException>(() => client.GetAllMetadatas("opportunity"));
                Assert.Equal(HttpStatusCode.NotFound, failure.StatusCode);
                Assert.Equal("Could not find an entity with the name 'opportunity'.", failure.Message);
            }
        }
    }
}
