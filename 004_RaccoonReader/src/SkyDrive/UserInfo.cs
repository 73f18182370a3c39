using System.Runtime.Serialization;

namespace SkyDrive
{
    /// <summary>
    /// The signed-in user, as the Live API's "me" request answers in JSON.
    /// </summary>
    [DataContract]
    public class UserInfo
    {
        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }

        [DataMember(Name = "last_name")]
        public string LastName { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }
    }
}
