/*
 * Generic API envelope holding a success flag, a typed data payload and an untyped displays value
 * that callers must cast.
 */
using Newtonsoft.Json;

namespace Zenlelin.Common.Domain.Models.Licensing
{
    [System.Serializable]
    public class Response<T>
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("displays")]
        public object Displays { get; set; }
    }
}
