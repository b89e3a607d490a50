/*
 * Holds a server version string and a modification time, bound from the JSON fields version and
 * mod_date through the attributes.
 */
using System.Text.Json.Serialization;

namespace CrowdSafeMap.Model
{
    public class ServerVersionData
    {
        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("mod_date")]
        public DateTime ModDate { get; set; }
    }
}
