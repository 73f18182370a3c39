namespace RaccoonCore.Settings
{
    /// <summary>
    /// The SkyDrive sign-in kept in the application settings; both values empty means signed out.
    /// </summary>
    public class SkyDriveUserLogin
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
