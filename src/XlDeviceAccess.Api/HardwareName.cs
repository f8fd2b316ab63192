/*
 * Attaches a display name string to an enum field, as on the hardware type members.
 */
using System;

namespace XlDeviceAccess.Api
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HardwareName : Attribute
    {
        public HardwareName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
