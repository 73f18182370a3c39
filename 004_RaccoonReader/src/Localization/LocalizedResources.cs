using RaccoonReader.Properties;

namespace RaccoonReader.Localization
{
    /// <summary>
    /// Gives the screens the localized strings as one object, so a culture change re-reads them
    /// all through one property.
    /// </summary>
    public class LocalizedResources
    {
        private static readonly AppResources LocalizedStrings = new AppResources();

        public AppResources Resources
        {
            get { return LocalizedStrings; }
        }
    }
}
