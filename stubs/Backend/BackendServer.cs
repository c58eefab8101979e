// Stand-in for the online services the code calls: the realtime database, the cloud functions
// (sign in and out with a key, the password check, the voice token), the secure-token service, the IP lookup, the
// remote-config settings and the file host. A small HTTP server on 127.0.0.1; the stand-ins where
// requests leave the program rewrite https://HOST/PATH?QUERY to {BaseUrl}/HOST/PATH?QUERY, so the
// first path segment names the service. Data is loaded from seed.json and kept in memory, or in the
// host's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace StandIn.Backend
{
    public static class BackendServer
    {
        public const string UrlVariable = "VENUE_BACKEND_URL";
        private const string Secret = "venue-backend-stand-in";

        private static readonly object sync = new object();
        private static HttpListener listener;
        private static JsonObject data;
        private static JsonObject remoteConfig;
        private static JsonObject passwords;
        private static string baseDir, dataDir, databaseFile;

        public static string BaseUrl { get; private set; }

        /// <summary>Files under dataFolder/files are served too, before those shipped beside the server. With
        /// keepDatabase, the database is kept in dataFolder/backend.json: a later start goes on from it.</summary>
        public static string Start(string dataFolder = null, bool keepDatabase = false)
        {
            lock (sync)
            {
                // (re)loads the seed data; a running server keeps its address
                baseDir = Path.GetDirectoryName(typeof(BackendServer).Assembly.Location);
                dataDir = dataFolder;
                var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(baseDir, "seed.json")));
                databaseFile = keepDatabase ? Path.Combine(dataFolder, "backend.json") : null;
                data = (databaseFile != null && File.Exists(databaseFile) ? JsonNode.Parse(File.ReadAllText(databaseFile)) : seed["database"].DeepClone()) as JsonObject;
                remoteConfig = seed["remoteConfig"].DeepClone() as JsonObject;
                passwords = seed["passwords"].DeepClone() as JsonObject;
                if (listener != null)
                {
                    return BaseUrl;
                }

                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = "http://127.0.0.1:" + port;
                listener = new HttpListener();
                listener.Prefixes.Add(BaseUrl + "/");
                listener.Start();
                var thread = new Thread(Listen) { IsBackground = true, Name = "BackendServer" };
                thread.Start(listener);
            }
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(UrlVariable)))
            {
                Environment.SetEnvironmentVariable(UrlVariable, BaseUrl);
            }
            return BaseUrl;
        }

        /// <summary>Changes a remote-config value that the next fetch answers.</summary>
        public static void SetRemoteConfig(string key, JsonNode value)
        {
            lock (sync)
            {
                remoteConfig[key] = value;
            }
        }

        public static void Stop()
        {
            lock (sync)
            {
                if (listener == null)
                {
                    return;
                }
                listener.Close();
                listener = null;
            }
        }

        private static void Listen(object state)
        {
            var l = (HttpListener)state;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private static void Handle(HttpListenerContext ctx)
        {
            try
            {
                string raw = ctx.Request.RawUrl ?? "/";
                int q = raw.IndexOf('?');
                string path = q < 0 ? raw : raw.Substring(0, q);
                var query = ParseQuery(q < 0 ? "" : raw.Substring(q + 1));
                var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string method = ctx.Request.HttpMethod.ToUpperInvariant();

                if (segments.Length == 0)
                {
                    // The bare base URL answers, for a connectivity check.
                    Reply(ctx, 200, "text/plain", "ok");
                    return;
                }
                string host = segments[0];
                var rest = segments.Skip(1).ToArray();
                switch (host)
                {
                    case "app-database.example":
                        Database(ctx, method, rest, query, body);
                        break;
                    case "app-functions.example":
                        Functions(ctx, rest.FirstOrDefault(), query);
                        break;
                    case "token-functions.example":
                        long expiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
                        var token = new JsonObject { ["token"] = "ag-" + Guid.NewGuid().ToString("N"), ["expiresIn"] = 3600, ["expiresAt"] = expiresAt };
                        Reply(ctx, 200, "application/json", token.ToJsonString());
                        break;
                    case "securetoken.googleapis.com":
                        SecureToken(ctx, body);
                        break;
                    case "api64.ipify.org":
                        // The real service answers the caller's public address. Here it is the
                        // address of the local connection, so it is always a loopback address.
                        Reply(ctx, 200, "text/plain", ctx.Request.RemoteEndPoint.Address.ToString());
                        break;
                    case "remote-config.example":
                        Reply(ctx, 200, "application/json", remoteConfig.ToJsonString());
                        break;
                    default:
                        ServeFile(ctx, segments);
                        break;
                }
            }
            catch (Exception e)
            {
                Reply(ctx, 500, "application/json", new JsonObject { ["error"] = e.Message }.ToJsonString());
            }
        }

        // The realtime database: GET, PUT and PATCH of JSON by path, every call with an id token.
        private static void Database(HttpListenerContext ctx, string method, string[] rest, Dictionary<string, string> query, string body)
        {
            // Only the path and the auth parameter matter here; other query parameters that the
            // real database REST API reads, such as shallow, orderBy or print, are ignored.
            var path = rest.ToList();
            if (path.Count > 0)
            {
                string last = path[path.Count - 1];
                path[path.Count - 1] = last.EndsWith(".json") ? last.Substring(0, last.Length - 5) : last;
                path.RemoveAll(string.IsNullOrEmpty);
            }
            // Every request needs a valid id token in the auth parameter, whatever the real
            // database's security rules would allow for that path, so even a read of public data
            // answers 401 without one.
            if (!query.TryGetValue("auth", out string idToken) || Verify("id", idToken) == null)
            {
                Reply(ctx, 401, "application/json", "{\"error\":\"Permission denied\"}");
                return;
            }
            JsonNode value;
            try
            {
                value = method == "GET" ? null : JsonNode.Parse(body);
            }
            catch (Exception)
            {
                Reply(ctx, 400, "application/json", "{\"error\":\"Invalid data; couldn't parse JSON object.\"}");
                return;
            }
            lock (sync)
            {
                switch (method)
                {
                    case "GET":
                        Reply(ctx, 200, "application/json", Get(path)?.ToJsonString() ?? "null");
                        return;
                    case "PUT":
                        string written = value?.ToJsonString() ?? "null";
                        Set(path, value);
                        Save();
                        Reply(ctx, 200, "application/json", written);
                        return;
                    case "PATCH":
                        if (value is JsonObject changes)
                        {
                            foreach (var pair in changes)
                            {
                                var childPath = path.Concat(pair.Key.Split('/', StringSplitOptions.RemoveEmptyEntries)).ToList();
                                Set(childPath, pair.Value?.DeepClone());
                            }
                            Save();
                            Reply(ctx, 200, "application/json", changes.ToJsonString());
                            return;
                        }
                        Reply(ctx, 400, "application/json", "{\"error\":\"Invalid data; couldn't parse JSON object.\"}");
                        return;
                }
            }
            // POST (push with a generated key) and DELETE, which the real database REST API
            // accepts, answer 405 here. Only GET, PUT and PATCH are served.
            Reply(ctx, 405, "application/json", "{\"error\":\"Method not allowed\"}");
        }

        private static void Functions(HttpListenerContext ctx, string name, Dictionary<string, string> query)
        {
            query.TryGetValue("Key", out string key);
            lock (sync)
            {
                var keyNode = key == null ? null : Get(new List<string> { "keys", key }) as JsonObject;
                if (name == "signOutWithKey")
                {
                    Reply(ctx, 200, "text/plain", keyNode != null ? "1" : "10");
                    return;
                }
                if (name == "checkPassword")
                {
                    // The password gate: answers the role whose password was given (staff, visitor), or nothing.
                    string password = query.GetValueOrDefault("Password", "");
                    Reply(ctx, 200, "text/plain", passwords.FirstOrDefault(pair => password != "" && pair.Value?.GetValue<string>() == password).Key ?? "");
                    return;
                }
                if (name != "signInWithKey")
                {
                    Reply(ctx, 404, "text/plain", "Not found");
                    return;
                }
                if (keyNode == null)
                {
                    SignInReply(ctx, "", "The invitation key is not valid.", "10");
                    return;
                }
                if (keyNode["blocked"]?.GetValue<bool>() == true)
                {
                    SignInReply(ctx, "", "This account was blocked.", "1");
                    return;
                }
                string userId = keyNode["userId"]?.GetValue<string>();
                if (!string.IsNullOrEmpty(userId) && Get(new List<string> { "users", userId }) != null)
                {
                    SignInReply(ctx, Issue("rt", userId), "", "");
                    return;
                }
                string firstName = query.GetValueOrDefault("FirstName", "");
                string lastName = query.GetValueOrDefault("LastName", "");
                if (firstName == "" || lastName == "")
                {
                    SignInReply(ctx, "", "Account doesn't exist yet", "4");
                    return;
                }
                userId = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
                string userType = keyNode["userType"]?.GetValue<string>() ?? "visitor";
                var profile = new JsonObject
                {
                    ["publicInfo"] = new JsonObject { ["changeableInfo"] = new JsonObject { ["country"] = "", ["groupName"] = "" } },
                    ["privateInfo"] = new JsonObject
                    {
                        ["changeableInfo"] = new JsonObject
                        {
                            ["firstName"] = firstName,
                            ["lastName"] = lastName,
                            ["org"] = query.GetValueOrDefault("Organization", ""),
                            ["cat"] = query.GetValueOrDefault("Category", "")
                        },
                        ["unChangeableInfo"] = new JsonObject { ["userType"] = userType, ["key"] = key }
                    }
                };
                Set(new List<string> { "users", userId }, profile);
                keyNode["userId"] = userId;
                Save();
                SignInReply(ctx, "", "Created normal user", "7");
            }
        }

        private static void SignInReply(HttpListenerContext ctx, string refreshToken, string error, string errorCode)
        {
            var answer = new JsonObject { ["refreshToken"] = refreshToken, ["error"] = error, ["errorCode"] = errorCode };
            Reply(ctx, 200, "application/json", answer.ToJsonString());
        }

        // Exchanges a refresh token this server issued for an id token of the same user.
        private static void SecureToken(HttpListenerContext ctx, string body)
        {
            string userId = null;
            try
            {
                userId = Verify("rt", JsonNode.Parse(body)?["refresh_token"]?.GetValue<string>());
            }
            catch (Exception)
            {
            }
            lock (sync)
            {
                if (userId == null || Get(new List<string> { "users", userId }) == null)
                {
                    Reply(ctx, 400, "application/json", "{\"error\":{\"code\":400,\"message\":\"INVALID_REFRESH_TOKEN\",\"status\":\"INVALID_ARGUMENT\"}}");
                    return;
                }
            }
            // The real exchange also returns a refresh_token, a token_type and a project_id. This
            // reply carries only id_token, user_id and expires_in, so a caller that expects a new
            // refresh token in the answer finds none.
            var answer = new JsonObject { ["id_token"] = Issue("id", userId), ["user_id"] = userId, ["expires_in"] = "3600" };
            Reply(ctx, 200, "application/json", answer.ToJsonString());
        }

        private static void ServeFile(HttpListenerContext ctx, string[] segments)
        {
            string file = new[] { dataDir, baseDir }.Where(dir => dir != null)
                .Select(dir => Path.Combine(new[] { dir, "files" }.Concat(segments).ToArray())).FirstOrDefault(File.Exists);
            if (file == null)
            {
                Reply(ctx, 404, "text/plain", "Not found");
                return;
            }
            string type = Path.GetExtension(file).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".pdf" => "application/pdf",
                ".json" => "application/json",
                ".txt" => "text/plain",
                _ => "application/octet-stream"
            };
            Reply(ctx, 200, type, File.ReadAllBytes(file));
        }

        private static JsonNode Get(List<string> path)
        {
            JsonNode node = data;
            foreach (string segment in path)
            {
                node = (node as JsonObject)?[segment];
            }
            return node;
        }

        private static void Save()
        {
            if (databaseFile != null)
            {
                Directory.CreateDirectory(dataDir);
                File.WriteAllText(databaseFile, data.ToJsonString());
            }
        }

        // Writes a node as the database does: nulls and empty objects are not stored, and writing
        // null deletes the node together with parents left empty.
        private static void Set(List<string> path, JsonNode value)
        {
            value = Clean(value);
            if (path.Count == 0)
            {
                data = value as JsonObject ?? new JsonObject();
                return;
            }
            if (value == null)
            {
                var parents = new List<JsonObject> { data };
                for (int i = 0; i < path.Count - 1; i++)
                {
                    if (parents[i][path[i]] is not JsonObject next)
                    {
                        return;
                    }
                    parents.Add(next);
                }
                parents[path.Count - 1].Remove(path[path.Count - 1]);
                for (int i = path.Count - 1; i > 0 && parents[i].Count == 0; i--)
                {
                    parents[i - 1].Remove(path[i - 1]);
                }
                return;
            }
            var node = data;
            for (int i = 0; i < path.Count - 1; i++)
            {
                if (node[path[i]] is not JsonObject child)
                {
                    child = new JsonObject();
                    node[path[i]] = child;
                }
                node = child;
            }
            node[path[path.Count - 1]] = value;
        }

        private static JsonNode Clean(JsonNode node)
        {
            if (node is JsonObject obj)
            {
                foreach (string key in obj.Select(p => p.Key).ToList())
                {
                    if (Clean(obj[key]) == null)
                    {
                        obj.Remove(key);
                    }
                }
                return obj.Count == 0 ? null : obj;
            }
            return node;
        }

        // Tokens carry their user and a signature, so a token issued in an earlier run still holds.
        private static string Issue(string kind, string userId)
        {
            // These tokens are four dot-separated fields, not the signed JWTs the real services
            // issue, so their claims cannot be read as a JWT.
            string nonce = Guid.NewGuid().ToString("N");
            return kind + "." + userId + "." + nonce + "." + Sign(kind, userId, nonce);
        }

        private static string Verify(string kind, string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length == 4 && parts[0] == kind && parts[3] == Sign(kind, parts[1], parts[2]))
            {
                return parts[1];
            }
            return null;
        }

        private static string Sign(string kind, string userId, string nonce)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(kind + "|" + userId + "|" + nonce + "|" + Secret));
            return Convert.ToHexString(hash).Substring(0, 16).ToLowerInvariant();
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (string part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? "" : part.Substring(eq + 1);
                result[Uri.UnescapeDataString(name.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return result;
        }

        private static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
        {
            Reply(ctx, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(body));
        }

        private static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
