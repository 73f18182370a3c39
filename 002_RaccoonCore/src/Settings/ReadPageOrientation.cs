namespace RaccoonCore.Settings
{
    /// <summary>
    /// Which page orientations the reader follows. The settings screen indexes its labels by the
    /// numeric value (Portrait, Landscape, Auto), so the order must stay.
    /// </summary>
    public enum ReadPageOrientation
    {
        Portrait,
        Landscape,
        Auto,
        PortraitReverse
    }
}
