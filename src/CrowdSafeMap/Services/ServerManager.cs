/*
 * Holds an injected HttpClient in a private field and exposes no members that use it.
 */
namespace CrowdSafeMap.Services
{
    public class ServerManager
    {
        private readonly HttpClient _httpClient;

        public ServerManager(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }
    }
}
