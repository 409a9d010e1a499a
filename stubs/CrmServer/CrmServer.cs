// Stand-in for a Dynamics CRM server, which can't be had here: the subset of the Web API that the
// plug-in's client calls, served on 127.0.0.1 from crmdata.json (organizations with their entities and
// attributes, and the users with their passwords), behind Basic authentication.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CrmServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            int index = Array.IndexOf(args, "--port");
            int port = index >= 0 ? int.Parse(args[index + 1]) : 5555;
            Start(port, Path.Combine(AppContext.BaseDirectory, "crmdata.json"));
            Console.WriteLine("CRM stand-in listening on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering on http://127.0.0.1:port/ from the data file; stop the listener to end it.
        /// </summary>
        public static HttpListener Start(int port, string dataFile)
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(dataFile));
            string address = "http://127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add(address + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Answer(context, data, address));
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, JsonNode data, string address)
        {
            using (HttpListenerResponse response = context.Response)
            {
                JsonNode user = User(context.Request.Headers["Authorization"], data);
                if (user == null)
                {
                    // This stub accepts only Basic credentials checked against its data file,
                    // whereas Dynamics CRM authenticates with Windows integrated sign-in or OAuth
                    // tokens.
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"CRM\"");
                    Fail(response, 401, "The user could not be authenticated.");
                    return;
                }
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                if (path == "/api/discovery/v9.0/Instances")
                {
                    Send(response, 200, Values(data["organizations"].AsArray().Select(o => new JsonObject
                    {
                        ["UniqueName"] = (string)o["UniqueName"],
                        ["FriendlyName"] = (string)o["FriendlyName"],
                        ["Url"] = address + "/" + (string)o["UniqueName"]
                    })));
                    return;
                }
                Match match = Regex.Match(path, @"^/([^/]+)/api/data/v9\.0/(WhoAmI|EntityDefinitions(?:\(LogicalName='([^']*)'\)/Attributes)?)$");
                if (!match.Success)
                {
                    Fail(response, 404, "Resource not found for the segment '" + path + "'.");
                    return;
                }
                JsonNode organization = Find(data["organizations"], "UniqueName", match.Groups[1].Value);
                if (organization == null)
                {
                    Fail(response, 404, "The organization '" + match.Groups[1].Value + "' does not exist.");
                    return;
                }
                if (match.Groups[2].Value == "WhoAmI")
                {
                    // The stub's WhoAmI answers with UserId alone, whereas the real Web API also
                    // returns BusinessUnitId and OrganizationId.
                    Send(response, 200, new JsonObject { ["UserId"] = (string)user["Id"] });
                    return;
                }
                if (!match.Groups[3].Success)
                {
                    Send(response, 200, Values(organization["entities"].AsArray().Select(e => new JsonObject
                    {
                        ["LogicalName"] = (string)e["LogicalName"],
                        ["DisplayName"] = Label((string)e["DisplayName"]),
                        ["Description"] = Label((string)e["Description"]),
                        ["ObjectTypeCode"] = (int)e["ObjectTypeCode"],
                        ["PrimaryIdAttribute"] = (string)e["PrimaryIdAttribute"]
                    })));
                    return;
                }
                JsonNode entity = Find(organization["entities"], "LogicalName", match.Groups[3].Value);
                if (entity == null)
                {
                    Fail(response, 404, "Could not find an entity with the name '" + match.Groups[3].Value + "'.");
                    return;
                }
                Send(response, 200, Values(entity["Attributes"].AsArray().Select(a => new JsonObject
                {
                    ["LogicalName"] = (string)a["LogicalName"],
                    ["AttributeType"] = (string)a["AttributeType"],
                    ["DisplayName"] = Label((string)a["DisplayName"]),
                    ["Description"] = Label((string)a["Description"]),
                    ["RequiredLevel"] = new JsonObject { ["Value"] = (string)a["RequiredLevel"] }
                })));
            }
        }

        /// <summary>
        /// The user in the data file whose Basic credential this is; a domain before a backslash is
        /// left aside.
        /// </summary>
        private static JsonNode User(string header, JsonNode data)
        {
            if (header == null || !header.StartsWith("Basic ")) return null;
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            JsonNode user = pair.Length == 2 ? Find(data["users"], "Name", pair[0].Split('\\').Last()) : null;
            return user != null && (string)user["Password"] == pair[1] ? user : null;
        }

        private static JsonNode Find(JsonNode list, string key, string value)
        {
            return list.AsArray().FirstOrDefault(n => string.Equals((string)n[key], value, StringComparison.OrdinalIgnoreCase));
        }

        private static JsonObject Label(string text)
        {
            // Only the Label of UserLocalizedLabel is sent, whereas the Web API's labels also
            // carry LocalizedLabels and the language code.
            return new JsonObject { ["UserLocalizedLabel"] = new JsonObject { ["Label"] = text } };
        }

        private static JsonObject Values(System.Collections.Generic.IEnumerable<JsonObject> rows)
        {
            return new JsonObject { ["value"] = new JsonArray(rows.ToArray()) };
        }

        private static void Fail(HttpListenerResponse response, int status, string message)
        {
            // The error code here is just the HTTP status in hex, 404 giving 0x00000194, whereas
            // the real Web API sends its own error codes.
            Send(response, status, new JsonObject { ["error"] = new JsonObject { ["code"] = "0x" + status.ToString("x8"), ["message"] = message } });
        }

        private static void Send(HttpListenerResponse response, int status, JsonNode body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
