/*
 * Tests InfoAPILib both against a local service started by RunningProcess.InfoAPIStub and offline:
 * the order and content of call events, how a request is built and checksummed, how table
 * references become typed attachments, and how results, dynamic tables and file attachments are
 * read or saved. Handler builds each client from one set of credentials, so only the key differs
 * between accepted and refused calls.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using InfoAPILib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// InfoAPILib: calls and their events against the stand-in, and the rules of requests, tables and attachments.
    /// </summary>
    public class InfoAPILibTests
    {
        /// <summary>
        /// Lower-case property names match the JSON field names of table rows.
        /// </summary>
        public class Row
        {
            public string name { get; set; }
            public double price { get; set; }
        }

        public class Report
        {
            public string email { get; set; }
        }

        /// <summary>
        /// The default key is the one the local service accepts; any other gives checksum_error.
        /// </summary>
        static InfoAPIHandler Handler(int pPort, string pKey = "demokey")
        {
            return new InfoAPIHandler { APIServerURL = "http://127.0.0.1:" + pPort + "/InfoAPI.aspx", username = "info", password = "apipass", client_id = "DEMO", client_pk = pKey, client_version = "1" };
        }

        [Fact]
        public void CallApiAndAsyncRaiseEventsWithResult()
        {
            int port = RunningProcess.FreePort();
            using (RunningProcess.InfoAPIStub(port, "[{\"email\":\"ana@example.test\"}]", "/tmp"))
            {
                InfoAPIHandler handler = Handler(port);
                var events = new List<string>();
                handler.APICallBeforeCall += (s, e) => events.Add("before");
                handler.APICallCompleted += (s, e) => events.Add("completed");
                handler.APICallAfterCall += (s, e) => events.Add("after");

                InfoAPIResponse response = handler.CallAPI(new InfoAPIParamsINFO());
                // Synchronous calls raise their events in this exact order.
                Assert.Equal(new[] { "before", "completed", "after" }, events);
                Assert.Equal("info", ((InfoAPIResultINFO)response.Result).username);

                InfoAPIResultINFO asyncResult = null;
                InfoAPIHandler asyncHandler = Handler(port);
                asyncHandler.APICallCompleted += (s, e) => asyncResult = (InfoAPIResultINFO)e.InfoAPIResponse.Result;
                asyncHandler.CallAPIAsync(new InfoAPIParamsINFO());
                Assert.True(Helpers.WaitFor(() => asyncResult != null));
                Assert.True(asyncResult.logedin);

                InfoAPIResponse refused = Handler(port, "wrongkey").CallAPI(new InfoAPIParamsINFO());
                Assert.Equal("checksum_error", refused.error_state);

                // An async error reaches its subscriber once, with the service's own state.
                var asyncErrors = new List<string>();
                InfoAPIHandler refusedAsync = Handler(port, "wrongkey");
                refusedAsync.APICallError += (s, e) => asyncErrors.Add(e.error_state);
                refusedAsync.CallAPIAsync(new InfoAPIParamsINFO());
                Assert.True(Helpers.WaitFor(() => asyncErrors.Count > 0));
                // The pause lets a second delivery of the same error arrive before checking there
                // was only one.
                System.Threading.Thread.Sleep(300);
                Assert.Equal(new[] { "checksum_error" }, asyncErrors);

                // An app option no factory knows gets the universal result, filled from the reply.
                var reports = new List<Report>();
                ((InfoAPIResult)Handler(port).CallAPI(new InfoAPIParamsUniversal { app_option = "getizvestajimail" }).Result).ReadTable("izvestaji", reports);
                Assert.Equal("ana@example.test", reports.Single().email);
            }
        }

        [Fact]
        public void RequestCarriesChecksumOverDataAndTableReferences()
        {
            // A fresh free port has no listener, so every call fails to connect.
            InfoAPIHandler handler = Handler(RunningProcess.FreePort());
            var errors = new List<string>();
            handler.APICallError += (s, e) => errors.Add(e.error_state);
            var parameters = new InfoAPIParamsUniversal();
            parameters.AddTableReference("items", new List<Row> { new Row { name = "a", price = 1.5 } });
            parameters.AddTableReference("array", new[] { new Row { name = "b" } });
            parameters.AddTableReference("projected", new[] { "c" }.Select(n => new Row { name = n }));
            dynamic row = new ExpandoObject();
            row.name = null;
            row.count = 2;
            parameters.AddTableReference("dynamic", new List<object> { row });

            // A failed call returns null and raises APICallError; once TriggerInfoAPICallException
            // is set it throws instead, still raising the event, hence two errors.
            Assert.Null(handler.CallAPI(parameters));
            handler.TriggerInfoAPICallException = true;
            Assert.Throws<InfoAPICallException>(() => handler.CallAPI(parameters));

            Assert.Equal(new[] { "API_CALL_ERROR", "API_CALL_ERROR" }, errors);
            // QueryString keeps the last request as JSON, so its fields can be checked without a
            // server.
            JObject request = JObject.Parse(handler.QueryString);
            string data = (string)request["data"];
            // The checksum is the MD5 of data, req_id and the client key joined in that order, as
            // upper-case hex without dashes.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(data + (string)request["req_id"] + "demokey"))).Replace("-", "");
            Assert.Equal(md5, (string)request["checksum"]);
            Assert.Equal("info", (string)request["username"]);
            JObject attachment = JObject.Parse((string)JObject.Parse(data)["databaseattachment"]);
            JToken table = attachment["items"][0];
            Assert.Equal("items", (string)table["table_name"]);
            // Fields follow Row's properties, so price is index 1 and has numeric type N.
            Assert.Equal("N", (string)table["fields"]["items"][1]["type"]);
            Assert.Equal(1.5, (double)table["rows"]["items"][0]["price"]);
            // An array and a deferred LINQ projection still yield fields from the element type,
            // name then price.
            foreach (int i in new[] { 1, 2 })
                Assert.Equal(new[] { "name", "price" }, attachment["items"][i]["fields"]["items"].Select(f => (string)f["name"]));
            // A null value gets type C and the integer 2 gets I.
            Assert.Equal(new[] { "C", "I" }, attachment["items"][3]["fields"]["items"].Select(f => (string)f["type"]));
        }

        [Fact]
        public void ReadTableReadsPlainObjectAttachment()
        {
            var result = new InfoAPIResultINFO();
            string attachment = "{\"count\":1,\"items\":[{\"table_name\":\"t\",\"fields\":{\"items\":[]},\"rows\":{\"items\":[{\"name\":\"x\",\"price\":2.5},{\"name\":\"y\",\"price\":3}]}}]}";
            // Fills the result as a reply would, with one table t of two rows in the PLAIN_OBJ
            // format.
            JsonConvert.PopulateObject(new JObject { ["database_format"] = "PLAIN_OBJ", ["databaseattachment"] = attachment }.ToString(), result);

            var rows = new List<Row>();
            result.ReadTable("t", rows);
            Assert.Equal(new[] { "x", "y" }, rows.ConvertAll(r => r.name));
            // The price 3, written without decimals, is still read into the double property.
            Assert.Equal(2.5, rows[0].price);

            var none = new List<Row>();
            // An unknown table name, or a result with no attachment, leaves the list empty instead
            // of throwing.
            result.ReadTable("other", none);
            new InfoAPIResultINFO().ReadTable("t", none);
            Assert.Empty(none);
        }

        [Fact]
        public void DynamicTableChecksFieldTypes()
        {
            var table = new InfoAPIDynamicTable();
            // Rows can only be added after fields are set.
            Assert.Throws<Exception>(() => table.AddRow(new[] { "a" }));
            table.SetFields(new[] { "name", "price,N", "ok,L" });
            table.AddRow(new[] { "a", "1.5", "true" });
            Assert.Equal(1.5, (double)table[0].price);
            Assert.Equal(true, table[0].ok);
            // A value that fails its field type throws and adds no row.
            Assert.ThrowsAny<FormatException>(() => table.AddRow(new[] { "b", "x", "true" }));
            // Setting fields again keeps existing rows, so the next row is index 1.
            table.SetFields(new[] { "n,I" });
            table.AddRow(new[] { "7" });
            Assert.Equal(7L, (long)table[1].n);
        }

        [Fact]
        public void AttachmentSaveWritesInsideFolderOnly()
        {
            string dir = Helpers.NewDir("attach");
            var attachment = new InfoAPIAttachment { type = "FILE", file_name = "a.txt", content = Convert.ToBase64String(Encoding.UTF8.GetBytes("hello")) };
            // Content is base64; Save writes it under the folder and returns the path.
            string saved = attachment.Save(dir);
            Assert.Equal("hello", File.ReadAllText(saved));

            var second = new InfoAPIAttachment { file_name = "b.txt" };
            var attachments = new InfoAPIAttachments { items = new List<InfoAPIAttachment> { attachment, second } };
            Assert.Same(second, attachments.Get("b.txt"));
            Assert.Null(attachments.Get("c.txt"));

            attachment.file_name = "../evil.txt";
            // A name that climbs out of the folder is refused with an exception.
            Assert.Throws<InvalidOperationException>(() => attachment.Save(dir));
            // Writing to a path that cannot be created returns false instead of throwing.
            Assert.False(InfoAPIFile.ByteArrayToFile("/proc/iws/a.txt", new byte[1]));
        }
    }
}
