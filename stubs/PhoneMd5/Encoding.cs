// Stand-in for the PhoneMd5 library's Encoding: the code-page encodings the phone lacked,
// handed on to .NET's code pages.
namespace PhoneMd5
{
    public static class Encoding
    {
        static Encoding()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The encoding of a Windows code page, such as 1251.
        /// </summary>
        public static System.Text.Encoding GetEncoding(int codepage)
        {
            return System.Text.Encoding.GetEncoding(codepage);
        }
    }
}
