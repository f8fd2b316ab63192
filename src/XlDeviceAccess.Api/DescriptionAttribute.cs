using System;

namespace XlDeviceAccess.Api
{
    /// <summary>
    /// Description-Markups für Enums
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DescriptionAttribute : Attribute
    {
        /// <summary>
        /// Read by XlException through GetAttribute to build its message text.
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// Description-Markups für Enums
        /// </summary>
        public DescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
