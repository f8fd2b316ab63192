/*
 * Array sizes for the interop structs; name buffers use XlMaxLength + 1.
 */
namespace XlDeviceAccess.Api
{
    public static class XlConstants
    {
        public const int XlConfigMaxChannels = 64;
        public const int XlMaxNameLength = 48;
        public const int XlMaxLength = 31;
    }
}
