using System.Text.Json.Serialization;

namespace CrowdSafeMap.Model
{
    /// <summary>
    /// The signed-in user's info as the user-info endpoint returns it.
    /// </summary>
    public class UserInfoData
    {
        [JsonPropertyName("email")]
        public string Email { get; set; }

        [JsonPropertyName("nickname")]
        public string Nickname { get; set; }
    }
}
