// Stand-in for the Windows Phone 8 SDK's System.ComponentModel.DesignerProperties: the app never
// runs in a designer here.
namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool
        {
            get { return false; }
        }
    }
}
