// Stand-in for the Pipad terminal device's data exchange service: it keeps the outside-screen
// state that it is given and sends nothing to a device.
namespace BIMS_HardwareDevice.TerminalDevice
{
    public static class DataExchangeService
    {
        public static int mPipadOutsideScreenShowType;
        public static string mPipadOutsideScreenADText = "";
        public static string mPipadOutsideScreenMonitorPhone = "";
        public static double mPipadOutsideScreenADTextHideSeconds;
        public static string mPipadOutsideScreenBackgroundImage;
        public static int mPipadOutsideScreenBackgroundImageType;

        public static void setPipadOutSideScreenBackgroundImage(string file, int type)
        {
            mPipadOutsideScreenBackgroundImage = file;
            mPipadOutsideScreenBackgroundImageType = type;
        }

        public static void setPipadOutSideScreenStaticText(string text, string phone)
        {
            mPipadOutsideScreenADText = text;
            mPipadOutsideScreenMonitorPhone = phone;
        }
    }
}
