using CrowdSafeMap.Model;
using CrowdSafeMap.Services;

namespace CrowdSafeMap
{
    /// <summary>
    /// Keeps the signed-in user's info for the whole app, so pages fetch it only once.
    /// </summary>
    public class DataSingletonService
    {
        private UserInfoData? _userInfo;

        /// <summary>
        /// A failed fetch (null) is not kept, so the next call asks the server again.
        /// </summary>
        public async Task<UserInfoData> GetUserInfoAsync(AuthenticationService authenticationService)
        {
            _userInfo ??= await authenticationService.GetUserInfoDataAsync();
            return _userInfo;
        }

        public void ClearUserInfo()
        {
            _userInfo = null;
        }
    }
}
