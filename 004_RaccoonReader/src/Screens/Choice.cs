/*
 * Four choice values; None is zero and so is the enum's default.
 */
namespace RaccoonReader.Screens
{
    public enum Choice
    {
        None = 0,
        Choice1 = 1,
        Choice2 = 2,
        Choice3 = 3,
    }
}
