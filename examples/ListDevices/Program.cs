/*
 * Lists every device the driver configuration reports, with its hardware name, serial number and
 * channel count, followed by the channels that belong to it. It returns 0 on success, or prints
 * the XlException message and returns 1.
 */
using System;
using XlDeviceAccess.Api;

namespace ListDevices
{
    public static class Program
    {
        public static int Main()
        {
            try
            {
                var config = XlWrapper.GetDriverConfigEx();
                foreach (var device in config.Item1)
                {
                    // If GetAttribute returns null for this hardware type, the ?. keeps it null
                    // and the parentheses print empty.
                    var hardwareName = ((HardwareType)device.hwType).GetAttribute<HardwareName>()?.Name;
                    Console.WriteLine($"{MarshalHelper.FromNullTerminatedCharArray(device.name)} ({hardwareName}), serial number {device.serialNumber}, {device.channelCount} channels");
                    // A device's channels sit side by side in config.Item2: with start 2 and count
                    // 4 the loop reads indices 2 to 5.
                    for (var i = device.channelStartIndex; i < device.channelStartIndex + device.channelCount; i++)
                    {
                        var channel = config.Item2[i];
                        Console.WriteLine($"    channel {channel.channelIndex}: hardware channel {channel.hwChannel}");
                    }
                }
                return 0;
            }
            catch (XlException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
