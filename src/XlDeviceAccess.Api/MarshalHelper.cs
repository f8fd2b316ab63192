using System;

namespace XlDeviceAccess.Api
{
    public static class MarshalHelper
    {
        /// <summary>
        /// Creates a C# string from the given char-Array.
        /// All characters after the terminating '\0'-character will be discarded.
        /// </summary>
        public static string FromNullTerminatedCharArray(char[] array)
        {
            // With no '\0' every element is kept, so the string length equals the array length.
            var terminatingNull = Array.IndexOf(array, '\0');

            return terminatingNull != -1
                ? new string(array, 0, terminatingNull)
                : new string(array);
        }
    }
}
