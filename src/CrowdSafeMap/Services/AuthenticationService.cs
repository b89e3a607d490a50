/*
 * Logs in against the API, keeps the returned token in browser localStorage through JS interop,
 * and sends it as a bearer header when fetching the current user's info. Login stores the token
 * and raises OnUserLoggedIn. Logout removes the token, clears the header and the cached user info
 * in DataSingletonService, then raises OnUserLoggedOut. The HttpClient is shared state: the header
 * that GetUserInfoDataAsync sets stays on every later request through that client until Logout.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using CrowdSafeMap.Model;
using Microsoft.JSInterop;

namespace CrowdSafeMap.Services
{
    public class AuthenticationService
    {
        private readonly HttpClient _httpClient;
        private readonly IJSRuntime _jsRuntime;
        private readonly DataSingletonService _dataSingletonService;
        /// <summary>
        /// The localStorage key that Login writes, GetToken reads and Logout removes.
        /// </summary>
        private const string TokenKey = "authToken";

        public event Action OnUserLoggedIn;
        public event Action OnUserLoggedOut;

        /// <summary>
        /// Only Token is read from the login response body.
        /// </summary>
        private class LoginResult
        {
            public string Token { get; set; } = default!;
        }

        public AuthenticationService(HttpClient httpClient, IJSRuntime jsRuntime, DataSingletonService dataSingletonService)
        {
            _httpClient = httpClient;
            _jsRuntime = jsRuntime;
            _dataSingletonService = dataSingletonService;
        }

        public async Task<bool> Login(string email, string password)
        {
            // Credentials go as a JSON body with the fields email and password. A failure status
            // returns false without touching storage or events, while network errors propagate to
            // the caller.
            var response = await _httpClient.PostAsJsonAsync("https://api.crowdsafe.example/api/v1/auth/login", new
            {
                email = email,
                password = password
            });

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<LoginResult>();
                // The token is stored before the event fires, so handlers that call GetToken
                // already see it.
                await _jsRuntime.InvokeVoidAsync("localStorage.setItem", TokenKey, result.Token);
                OnUserLoggedIn?.Invoke();
                return true;
            }

            return false;
        }

        public async Task<UserInfoData> GetUserInfoDataAsync()
        {
            try
            {
                // Reading the token on each call picks up whatever Login or Logout last left in
                // storage.
                string? Token = await GetToken();

                // Set on DefaultRequestHeaders, so it applies to every later request on this
                // client, not only this one.
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);

                var response = await _httpClient.GetAsync("https://api.crowdsafe.example/api/v1/user/info");

                // A failure status, malformed JSON and any other exception all end in null, so
                // null is the only failure signal callers receive.
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        await response.Content.ReadAsStringAsync();
                        var serverVersionData = await response.Content.ReadFromJsonAsync<UserInfoData>();
                        return serverVersionData;
                    }
                    catch (System.Text.Json.JsonException)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<string?> GetToken()
        {
            // localStorage.getItem yields null for a missing key, which arrives here as a null
            // string.
            return await _jsRuntime.InvokeAsync<string>("localStorage.getItem", TokenKey);
        }

        public async Task Logout()
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", TokenKey);
            // GetUserInfoDataAsync set the bearer on the shared HttpClient; later requests must not carry it.
            _httpClient.DefaultRequestHeaders.Authorization = null;
            _dataSingletonService.ClearUserInfo();
            // Raised last, after storage, the header and the cached user info are cleared.
            OnUserLoggedOut?.Invoke();
        }
    }
}
