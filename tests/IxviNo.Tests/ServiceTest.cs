/*
 * Gives each test a running HttpService over DbTest's fresh database, plus helpers that post
 * JSON-RPC 2.0 calls to it. The constructor sets the port, the allowed device types and the access
 * id before Run. Dispose removes the event subscription and stops the service before DbTest
 * deletes the file. Call returns any reply; the two-argument Call and Refusal separate results
 * from refusals, and Animal and UploadConfig build the payloads the tests share.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxviNo.Tests
{
    /// <summary>
    /// Runs HttpService as the main window does, on a free loopback port, with the PDA "PDA1"
    /// allowed and the service not busy, as the sync window sets them.
    /// </summary>
    public abstract class ServiceTest : DbTest
    {
        /// <summary>
        /// Each OnState raised is logged as the method name followed by the state number, such as
        /// State2.
        /// </summary>
        protected readonly List<string> states = new List<string>();
        /// <summary>
        /// Kept so Dispose removes this exact delegate from the static OnState event; if it stayed
        /// subscribed, later tests' events would still reach this list.
        /// </summary>
        private readonly Action<string, int, int> onState;

        protected ServiceTest()
        {
            UseFreeApiPort();
            // Only PDA is a known device type, so State with any other deviceType is refused.
            FormMain.DeviceTypeList = new List<DeviceType> { new DeviceType { Id = "PDA", TagTypes = new[] { 1 }, Types = new string[0] } };
            HttpService.Init(false);
            // Only PDA1 is let in; other device ids get Access not allowed.
            HttpService.AccessId = "PDA1";
            onState = (method, state, count) => { lock (states) states.Add(method + state); };
            HttpService.OnState += onState;
            HttpService.Run();
        }

        public override void Dispose()
        {
            HttpService.OnState -= onState;
            HttpService.Stop();
            base.Dispose();
        }

        /// <summary>Posts one JSON-RPC call; returns the HTTP status and the reply.</summary>
        protected JObject Call(string method, object parameters, out int status)
        {
            var body = new JObject { { "jsonrpc", "2.0" }, { "method", method }, { "id", "1" }, { "params", JToken.FromObject(parameters) } };
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // WebClient throws WebException on error statuses; the catch takes only those
                // carrying an HTTP response, so the error body is read and parsed, while
                // connection failures propagate.
                try
                {
                    string text = client.UploadString("http://127.0.0.1:" + AppOptions.ApiPort + "/", body.ToString());
                    status = 200;
                    return JObject.Parse(text.TrimStart('\uFEFF'));
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse response)
                {
                    status = (int)response.StatusCode;
                    using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                        return JObject.Parse(reader.ReadToEnd().TrimStart('\uFEFF'));
                }
            }
        }

        protected JToken Call(string method, object parameters)
        {
            var reply = Call(method, parameters, out int status);
            // A refusal becomes an exception carrying the service's error data, so an unexpected
            // refusal fails the test with that text.
            if (status != 200) throw new Exception((string)reply["error"]["data"]);
            return reply["result"];
        }

        protected string Refusal(string method, object parameters)
        {
            var reply = Call(method, parameters, out int status);
            // -32603 is the JSON-RPC internal error code, and refusals come with HTTP 500.
            Assert.Equal(500, status);
            Assert.Equal(-32603, (int)reply["error"]["code"]);
            return (string)reply["error"]["data"];
        }

        /// <summary>
        /// The defaults name a shed, style and pasture that UploadConfig adds, so an animal built
        /// with them is accepted once the config is uploaded.
        /// </summary>
        protected static object Animal(long id, string pid, string eid, string shortId, string shed = "A1", string style = "西门塔尔", string pasture = "东区牧场")
        {
            return new { id, pid, eid, shed, pasture, style, shortId, male = 1, flag = "红", birthday = "2025-06-01", t = 1765700000000L };
        }

        protected void UploadConfig()
        {
            // serverSyncId 1 matches what State returns at registration.
            Call("UploadConfig", new
            {
                deviceId = "PDA1", serverSyncId = 1, mobileSyncId = 5,
                pastures = new[] { new { name = "东区牧场", sheds = new[] { new { name = "A1" }, new { name = "A2" } } } },
                taskTypes = new[] { new { name = "测温" } },
                styles = new[] { new { name = "西门塔尔" }, new { name = "安格斯" } }
            });
        }
    }
}
