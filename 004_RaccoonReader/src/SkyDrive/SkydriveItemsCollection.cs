using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SkyDrive
{
    /// <summary>
    /// The Live API's answer to a folder's files request: its items under "data".
    /// </summary>
    [DataContract]
    public class SkydriveItemsCollection
    {
        [DataMember(Name = "data")]
        public List<SkyDriveItem> data { get; set; }
    }
}
