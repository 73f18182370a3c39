// Stand-in for RestSharp's RestResponse, which DropNet hands back for a downloaded file.
namespace RestSharp
{
    public class RestResponse
    {
        /// <summary>
        /// The body of the response.
        /// </summary>
        public byte[] RawBytes { get; set; }
    }
}
