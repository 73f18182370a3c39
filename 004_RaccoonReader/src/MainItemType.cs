/*
 * Five main item kinds with fixed values; Dropbox, at zero, is the default.
 */
namespace RaccoonReader
{
    public enum MainItemType
    {
        Dropbox = 0,
        SkyDrive = 1,
        Feedbooks = 2,
        Flibusta = 3,
        Ebooksgratuits = 4,
    }
}
