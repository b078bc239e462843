using System;
using System.Threading.Tasks;
using CyleRia.Contracts.Managers;
using CyleRia.Helpers;
using CyleRia.Models.Enums;

namespace CyleRia.Managers
{
    /// <summary>
    /// Keeps the access state and trial days the server reports in Settings, so they survive a
    /// restart and can be read offline.
    /// </summary>
    public class AccessManager : IAccessManager
    {
        private readonly IDataManager _dataManager;

        public AccessManager(IDataManager dataManager)
        {
            _dataManager = dataManager;
        }

        public AccessStateEnum AccessState => Settings.AccessState;

        public int DaysRemaining => Settings.DaysRemaining;

        /// <summary>
        /// Returns the state the server reports; Unknown when it could not be read, and the stored
        /// state is then kept. Before the device has an access token the server is not asked.
        /// </summary>
        public async Task<AccessStateEnum> UpdateAccessState()
        {
            if (string.IsNullOrEmpty(Settings.PrivateAccessToken))
            {
                return AccessStateEnum.Unknown;
            }

            var (accessState, daysRemaining) = await _dataManager.GetAccessMode();
            if (accessState != AccessStateEnum.Unknown)
            {
                Settings.AccessState = accessState;
                Settings.DaysRemaining = (int)Math.Ceiling(daysRemaining);
            }

            return accessState;
        }
    }
}
