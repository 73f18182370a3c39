using WindowsPhone;

namespace Phone
{
    /// <summary>
    /// Starts Raccoon Reader on the phone stand-in; the shell reads commands from standard input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            PhoneHost.Run(() => new RaccoonReader.App());
        }
    }
}
