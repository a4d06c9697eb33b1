// Stand-in for the InfoAPI reporting service (it can't be had here): a small working replacement
// with only what InfoAPIHandler and GetIzvestajiMailPlugin send and read. It takes the form POST
// (json, DebugLevel, DebugSection, APIVersion), checks user, password and the request checksum,
// answers INFO with the user's data and getizvestajimail with the rows of its data file as a
// PLAIN_OBJ database attachment table "izvestaji", and serves its files folder at
// /getfile/izvmail/<year>/<name>.
// Usage: mono InfoAPIStub.exe <settings.json>, settings:
// { "Prefix": "http://127.0.0.1:31001/", "Path": "/InfoAPI.aspx",
//   "Users": [ { "username": "info", "password": "...", "fullname": "..." } ],
//   "Clients": { "DEMO": "<client key>" }, "DataFile": "rows.json", "FilesFolder": "files" }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using InfoAPILib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace InfoAPIStub
{
    class StubSettings
    {
        public string Prefix = "http://127.0.0.1:31001/";
        public string Path = "/InfoAPI.aspx";
        public List<Dictionary<string, string>> Users = new List<Dictionary<string, string>>();
        public Dictionary<string, string> Clients = new Dictionary<string, string>();
        public string DataFile;
        public string FilesFolder;
    }

    static class Program
    {
        static StubSettings Settings;

        static void Main(string[] args)
        {
            Settings = JsonConvert.DeserializeObject<StubSettings>(File.ReadAllText(args[0]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Settings.Prefix);
            listener.Start();
            Console.WriteLine("InfoAPI stand-in listening on " + Settings.Prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Handle(HttpListenerContext pContext)
        {
            string path = pContext.Request.Url.AbsolutePath;
            Console.WriteLine(pContext.Request.HttpMethod + " " + path);
            string[] parts = path.Split('/');
            if (pContext.Request.HttpMethod == "GET" && parts.Length == 5 && parts[1] == "getfile" && parts[2] == "izvmail" && parts[3].All(char.IsDigit))
            {
                string name = HttpUtility.UrlDecode(parts[4]);
                string file = System.IO.Path.Combine(Settings.FilesFolder, name);
                if (name == System.IO.Path.GetFileName(name) && File.Exists(file))
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    pContext.Response.ContentType = "application/octet-stream";
                    pContext.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    return;
                }
            }
            else if (pContext.Request.HttpMethod == "POST" && path == Settings.Path)
            {
                string body = new StreamReader(pContext.Request.InputStream).ReadToEnd();
                JObject request = JObject.Parse(HttpUtility.ParseQueryString(body)["json"]);
                byte[] answer = Encoding.UTF8.GetBytes(Answer(request).ToString(Formatting.None));
                pContext.Response.ContentType = "application/json; charset=utf-8";
                pContext.Response.OutputStream.Write(answer, 0, answer.Length);
                return;
            }
            pContext.Response.StatusCode = 404;
        }

        static JObject Answer(JObject pRequest)
        {
            string clientId = (string)pRequest["client_id"] ?? "";
            string data = (string)pRequest["data"] ?? "";
            string reqId = (string)pRequest["req_id"] ?? "";
            string appOption = (string)pRequest["app_option"] ?? "";
            JObject response = new JObject { ["req_id"] = reqId, ["app_option"] = appOption, ["api_version"] = pRequest["api_version"] };
            var user = Settings.Users.FirstOrDefault(u => u["username"] == (string)pRequest["username"]);
            string clientKey;

            if (!Settings.Clients.TryGetValue(clientId, out clientKey))
                return Error(response, "client_error", "Unknown client: " + clientId);
            if (!string.Equals((string)pRequest["checksum"], new InfoAPIEnvelope().GetChecksum(data, reqId, clientKey), StringComparison.OrdinalIgnoreCase))
                return Error(response, "checksum_error", "Request checksum does not match");
            if (user == null || user["password"] != (string)pRequest["password"])
                return Error(response, "login_error", "Wrong username or password");

            JObject result = new JObject { ["app_option"] = appOption, ["error_state"] = "ok" };
            switch (appOption.ToLower())
            {
                case "info":
                    result["username"] = user["username"];
                    result["fullname"] = user.ContainsKey("fullname") ? user["fullname"] : "";
                    result["logedin"] = true;
                    response["error_message"] = "Logged in as " + user["username"];
                    break;
                case "getizvestajimail":
                    JArray rows = JArray.Parse(File.ReadAllText(Settings.DataFile));
                    JArray fields = new JArray(new[] { "id_izv", "naziv_izv", "putanja", "primalac", "email", "body" }.Select(f => new JObject { ["name"] = f, ["type"] = "C" }));
                    JObject table = new JObject
                    {
                        ["table_name"] = "izvestaji",
                        ["fields"] = new JObject { ["count"] = fields.Count, ["items"] = fields },
                        ["rows"] = new JObject { ["count"] = rows.Count, ["items"] = rows },
                    };
                    result["database_format"] = "PLAIN_OBJ";
                    result["databaseattachment"] = new JObject { ["count"] = 1, ["items"] = new JArray(table) }.ToString(Formatting.None);
                    response["error_message"] = rows.Count + " rows";
                    break;
                default:
                    return Error(response, "app_option_error", "Unknown app_option: " + appOption);
            }
            response["error_state"] = "ok";
            response["data"] = result.ToString(Formatting.None);
            response["checksum"] = new InfoAPIEnvelope().GetChecksum((string)response["data"], reqId, clientKey);
            return response;
        }

        static JObject Error(JObject pResponse, string pState, string pMessage)
        {
            Console.WriteLine(pState + ": " + pMessage);
            pResponse["error_state"] = pState;
            pResponse["error_message"] = pMessage;
            return pResponse;
        }
    }
}
