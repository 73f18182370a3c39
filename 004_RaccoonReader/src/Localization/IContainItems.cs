/*
 * Declares a contract for types that can show their items on request.
 */
namespace RaccoonReader.Localization
{
    public interface IContainItems
    {
        void ShowItems();
    }
}
