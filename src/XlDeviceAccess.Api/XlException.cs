/*
 * Exception holding the driver's XlStatus; its message combines the status's Description text and
 * numeric code.
 */
using System;
using System.Runtime.Serialization;

namespace XlDeviceAccess.Api
{
    [Serializable]
    public class XlException : Exception
    {
        public XlStatus Status { get; }

        /// <summary>
        /// Statuses lacking a Description attribute leave that text empty.
        /// </summary>
        public XlException(XlStatus status)
            : base($"XL-API returned: {status.GetAttribute<DescriptionAttribute>()?.Description} [ErrorCode: {(uint)status}]")
        {
            Status = status;
        }

        protected XlException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
