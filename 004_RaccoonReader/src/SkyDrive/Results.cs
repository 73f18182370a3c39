namespace SkyDrive
{
    /// <summary>
    /// Tells the answers of the Live API apart in the shared download handler: the user or a
    /// folder listing.
    /// </summary>
    public enum Results
    {
        User,
        Folder
    }
}
