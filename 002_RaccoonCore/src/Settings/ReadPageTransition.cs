namespace RaccoonCore.Settings
{
    /// <summary>
    /// How the reader turns a page. The settings screen indexes its labels by the numeric value
    /// (Curl, Slide, None), so the order must stay.
    /// </summary>
    public enum ReadPageTransition
    {
        Curl,
        Slide,
        InstantSlide
    }
}
