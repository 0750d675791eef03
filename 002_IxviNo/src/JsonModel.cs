/*
 * Shapes of a JSON-RPC 2.0 request and reply, mapped to their lower-case JSON names for
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxviNo
{
    class JsonRpcRequest
    {
        [JsonProperty("jsonrpc")]
        public string JsonRpc { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>
        /// Kept as a raw JToken because the server checks itself that it is an object.
        /// </summary>
        [JsonProperty("params")]
        public JToken Params { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Filled in by the server from the caller's address after parsing.
        /// </summary>
        public string Ip { get; set; }
    }

    class JsonRpcResponse
    {
        [JsonProperty("jsonrpc")]
        public string JsonRpc { get; set; }

        [JsonProperty("result")]
        public object Result { get; set; }

        [JsonProperty("error")]
        public object Error { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
