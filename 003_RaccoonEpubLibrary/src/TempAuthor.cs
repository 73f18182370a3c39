/*
 * Internal holder pairing an author's first and last name, with no logic.
 */
namespace RaccoonEpubLibrary
{
    class TempAuthor
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
