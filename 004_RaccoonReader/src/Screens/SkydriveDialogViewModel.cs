/*
 * Dialog view model that keeps an injected settings object plus fields for credentials, progress
 * and login state; in the code shown, only the constructor assigns anything.
 */
using System.Windows;
using Caliburn.Micro;
using RaccoonCore.Settings;
using RaccoonReader.Localization;

namespace RaccoonReader.Screens
{
    /// <summary>
    /// Contains logic for SkydriveDialogView
    /// </summary>
    public class SkydriveDialogViewModel : LocalizableScreen
    {
        private string _email;
        private string _password;
        private readonly IAppSettings _appSettings;
        private bool _indeterminate;
        private bool _progressVisible;
        /// <summary>
        /// Starts true while the other flags start false.
        /// </summary>
        private bool _canLogin = true;
        
        public SkydriveDialogViewModel(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        private void SetDebugCredentials()
        {
        }
    }
}
