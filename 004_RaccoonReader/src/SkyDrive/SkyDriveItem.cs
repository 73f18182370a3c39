using System.Runtime.Serialization;

namespace SkyDrive
{
    /// <summary>
    /// One folder or file of a SkyDrive listing, as the Live API sends it in JSON.
    /// </summary>
    [DataContract]
    public class SkyDriveItem
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        /// <summary>
        /// The Live "type": "folder" or "album" for folders, "file" (or a kind of file such as
        /// "photo") otherwise.
        /// </summary>
        [DataMember(Name = "type")]
        private string _type;

        public bool Is_Dir
        {
            get { return _type == "folder" || _type == "album"; }
        }
    }
}
