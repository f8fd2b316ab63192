using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace XlDeviceAccess.Api
{
    /// <summary>
    /// Hardwaretypes
    /// </summary>
    public enum HardwareType : uint
    {
        /// <summary>
        /// The uint values must match the hwType codes in the config structs. Members are not in
        /// value order, so order carries no meaning.
        /// </summary>
        [HardwareName("None")]
        None = 0x00000000,
        [HardwareName("Virtual")]
        Virtual = 0x00000001,
        [HardwareName("VN8912A")]
        VN8912A = 0x0000002d,
        [HardwareName("VN1610")]
        VN1610 = 0x00000037,
        [HardwareName("VN1630")]
        VN1630 = 0x00000039,
        [HardwareName("VN1640")]
        VN1640 = 0x0000003b,
        [HardwareName("VN1611")]
        VN1611 = 0x0000003f,
        [HardwareName("VN5240")]
        VN5240 = 0x00000040,
        [HardwareName("VN5610")]
        VN5610 = 0x00000041,
        [HardwareName("VN5620")]
        VN5620 = 0x00000042,
        [HardwareName("VN5650")]
        VN5650 = 0x00000044,
        [HardwareName("VN1630 log")]
        VN1630log = 0x0000004F,
        [HardwareName("VN7610")]
        VN7610 = 0x00000051,
        [HardwareName("VN5640")]
        VN5640 = 0x00000059,
        [HardwareName("VN5610A")]
        VN5610A = 0x00000065,
        [HardwareName("VN4610")]
        VN4610 = 0x00000069,
        [HardwareName("VT6306")]
        VT6306 = 0x0000006B,
        [HardwareName("VN5430")]
        VN5430 = 0x0000006D,
        [HardwareName("VN1530")]
        VN1530 = 0x00000070,
        [HardwareName("VN1531")]
        VN1531 = 0x00000071,
        [HardwareName("VX1135")]
        VX1135 = 0x00000068,
        [HardwareName("VX1161.41A")]
        VX1161_41A = 0x00000072,
        [HardwareName("VX1161.41B")]
        VX1161_41B = 0x00000073,
        [HardwareName("VGNSS")]
        VGNSS = 0x00000074,
        [HardwareName("VXLAPINIC")]
        VXLAPINIC = 0x00000076,
        [HardwareName("VP6400SMC")]
        VP6400SMC = 0x00000077,
        [HardwareName("VN7570")]
        VN7570 = 0x00000043,
        [HardwareName("VN7572")]
        VN7572 = 0x00000053
    }

    /// <summary>
    /// Every import returns this type, so the native status is read as a 16-bit value. Codes not
    /// listed here still reach XlException, as bare numbers.
    /// </summary>
    public enum XlStatus : short
    {
        Success = 0,

        [Description("Wrong parameter")]
        WrongParameter = 101,

        [Description("Invalid access")]
        InvalidAccess = 112,

        [Description("Not implemented")]
        NotImplemented = 117,

        [Description("Hardware not ready")]
        HardwareNotReady = 120,

        [Description("Hardware not present")]
        HardwareNotPresent = 129,

        /// <summary>
        /// The wrapper treats this like Success on a size query, then calls again with a buffer.
        /// </summary>
        [Description("Insufficient buffer")]
        InsufficientBuffer = 135,

        [Description("Invalid handle")]
        InvalidHandler = 155,

        /// <summary>
        /// Non-zero, so every wrapper method that checks for Success throws on this code and on
        /// LoadFallbackConfig.
        /// </summary>
        [Description("Activated default config")]
        ActivateDefaultConfig = 207,

        [Description("Loaded fallback config")]
        LoadFallbackConfig = 208,

        [Description("Error")]
        Error = 255,
    }

    /// <summary>
    /// Structs for xlGetDriverConfigEx
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLbusParams
    {
        /// <summary>
        /// Together with the 28 raw bytes this gives 32 bytes, and Pack = 1 adds no padding.
        /// </summary>
        public uint busType;

        // RAW 28 bytes (28+4=32 = xlbusParam)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
        private byte[] raw;
    }

    /// <summary>
    /// Pack = 1 lays the fields out with no padding: 8 + 4 × 4 + 10 × 4 = 64 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLCommonDriverConfigInt
    {
        public ulong dllVersion;
        public uint deviceCount;
        public uint channelCount;
        public uint deviceCfgSizeDll;
        public uint channelCfgSizeDll;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public uint[] reserved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLDeviceDrvConfigInt
    {
        /// <summary>
        /// The struct keeps the default Ansi CharSet, so each char takes one byte and name takes 48
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlConstants.XlMaxNameLength)]
        public char[] name;

        public uint hwType;
        public uint hwIndex;
        public uint serialNumber;
        public uint articleNumber;
        public ulong driverVersion;
        public ulong fpgaVersion;
        public ulong fpga2Version;
        public ulong fwVersion;
        public ulong fw2Version;
        public ulong bcVersion;
        public uint hwRevision;
        public uint loggerStorageInfo;
        public ulong loggerFwVersion;
        public ulong loggerFpgaVersion;
        public int  rxCycleTimeMode;
        public uint connectionInfo;
        public uint specialDeviceStatus;
        public uint channelStartIndex;
        public uint channelCount;
        public uint remoteDeviceStartIndex;     // not used
        public uint remoteDeviceCount;          // not used
        public uint isRemoteDevice;             // not used
        public uint regionCode;
        public int  maxDeviceTemperature;
        public uint fpgaBuildTime;
        public uint fpgaImgNr;
        public int  temperatureLimit;
        public int  currentTemperature;
        public int  overTemperature;
        public uint bootocodeBuildTime;
        public uint firmwareBuildTime;
        public uint driverBuildTime;
        public uint configStatus;
        public uint gpbVersion;
    }

    /// <summary>
    /// SizeConst 256 must equal the deviceCount that GetDriverConfigExFixedSize announces to the
    /// driver.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLDeviceDrvConfigInt_Array
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public XLDeviceDrvConfigInt[] devices;
    }

    /// <summary>
    /// Field widths and order must mirror the native record byte for byte. One wrong width shifts
    /// every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLChannelDrvConfigInt
    {
        public uint hwChannel;
        public uint channelIndex;               // not used

        public uint deviceIndex;                // not used
        public uint remoteChannelIndex;
        public uint interfaceVersion;
        public uint isOnBus;                    // not used
        public ulong channelCapabilities;
        public ulong channelCapabilities2;      // not used
        public ulong channelBusCapabilities;
        public ulong channelBusActiveCapabilities;
        public ulong connectedBusType;
        /// <summary>
        /// Embedded as 32 bytes inline, not as a pointer.
        /// </summary>
        public XLbusParams busParams;
        public uint currentlyAvailableTimestamps;

        /// <summary>
        /// 48 one-byte Ansi characters, as in XLDeviceDrvConfigInt.name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlConstants.XlMaxNameLength)]
        public char[] trxName;

        public uint trxType;
        public uint trxConfigError;
        public uint trxHwRevision;
        public ulong trxFwVersion;
        public uint trxSpecialCabFlags;
        public uint trxDominantTimeout;
        public uint trxDominantRecessiveDelay;
        public uint trxRecessiveDominantDelay;
        public uint trxMinimalSupplyVoltage;
        public uint trxMaximalSupplyVoltage;
        public uint trxMaximalBaudrate;
        public uint trxBreakOffset;
        public uint trxDelimiterOffset;
        public uint trxDisturbanceDelay;
    }

    /// <summary>
    /// SizeConst 256 must equal the channelCount that GetDriverConfigExFixedSize announces to the
    /// driver.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLChannelDrvConfigInt_Array
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public XLChannelDrvConfigInt[] channels;
    }

    /// <summary>
    /// Structs for xlGetDriverConfig
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLchannelConfig
    {
        /// <summary>
        /// 31 characters plus the terminating '\0' make 32 one-byte slots.
        /// MarshalHelper.FromNullTerminatedCharArray cuts at the first '\0'.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlConstants.XlMaxLength + 1)]
        public char[] name;                 // !< Name of the channel (read from driver config)

        /// <summary>
        /// Pack = 1 means each byte field is followed directly by the next field. Changing a width
        /// here moves every later offset.
        /// </summary>
        public byte hwType;                 // !< Hardware type of selected HW_TYPE_xxx (read from driver config)
        public byte hwIndex;                // !< Hardware type specific index of the board (read from driver config)
        public byte hwChannel;              // !< Index of the selected channel on this module (read from driver config)
        public ushort transceiverType;      // !< Transceiver type (CANpiggy:see \ref transceiverType; LIN: see \ref linTransceiverType; DAIO: see \ref xlDaioPiggyType)
        public ushort transceiverState;     // !< State of the plugged transceiver (read from driver config, see error codes below)
        public ushort configError;          // !< Defines whether a transceiver error occurred (see error codes below, read from driver config)
        public byte channelIndex;           // !< Index of the channel (form xlOpenPort until xlClosePort)
        public ulong channelMask;           // !< Mask of the selected channel (read from driver config)
        public uint channelCapabilities;    // !< Supported channel features (see \ref driverCapsMask)
        public uint channelBusCapabilities; // !< Operationmodes of this channel (can be changed in the driver)
        public byte isOnBus;                // !< Description whether this channel is successfully opened (xlOpenPort) and activated (xlActivateChannel)
        public uint connectedBusType;       // !< Connected bus type. Use bus type specific value (see \ref xlBusTypes) for bus setup

        // !< Use bus type specific struct for bus setup (one is not allowed to select a non-defined bus params struct)
        // !< for type safe coding variables could be accessed via a reference
        // !< use (XLcanParams &) to get the reference of canParamsX2
        public XLbusParams busParams;
        public uint _doNotUse;                  // !< Reserved - do not use it
        public uint driverVersion;              // !< Used driver version

        public uint interfaceVersion;           // !< Interface version the channel is opened with
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public uint[] raw_data;                 // !< Bus type specific channel information (for mode details: see reference Guide: \ref StructularElementsS)
        public uint serialNumber;               // !< Serial number of the module this channel belongs to (e.g. VN1610)
        public uint articleNumber;              // !< Article number of the module this channel belongs to (e.g. VN1610)

        /// <summary>
        /// Sized like name: 32 bytes including the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlConstants.XlMaxLength + 1)]
        public char[] transceiverName;          // !< Name of the transceiver piggy module
        public uint specialCabFlags;            // !< Information about special modes of transceivers with D-sub connectors
        public uint dominantTimeout;            // !< Transceiver dominant timeout in microseconds, 0 - transceiver manages timeout itself           .
        public byte dominantRecessiveDelay;     // !< Time, in microseconds, from start of the CAN (or LIN) frame to the transition to recessive bit
        public byte recessiveDominantDelay;     // !< Time, in microseconds, from start of the CAN (or LIN) frame to the transition to dominant bit.
        public byte connectionInfo;             // !< Connection info, if any. 0xFF means no extra info is available
        public byte currentlyAvailableTimestamps; // !< 1 if timesync and timestamps are available (e.g. Ethernet); 0 otherwise.
        public ushort minimalSupplyVoltage;     // !< minimal supply voltage supplied by the interface (in millivolt)
        public ushort maximalSupplyVoltage;     // !< maximal supply voltage supplied by the interface (in millivolt)
        public uint maximalBaudrate;            // !< maximal bitrate supported by the transceiver (in bits/second)
        public byte fpgaCoreCapabilities;       // !< capabilities of the FPGA core. 0xFF if unknown.
        public byte specialDeviceStatus;        // !< bitfield containing special status flags for the device (e.g. temperature sensor exceeded some threshold)
        public ushort channelBusActiveCapabilities; // !< Information about active operation mode of this channel (read-only field)
        public ushort breakOffset;              // !< Defines additional periods in brake state (in only requiered for special cases!)
        public ushort delimiterOffset;          // !< Defines additional periods in delimiter state (in only requiered for special cases!)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public uint[] reserved;                 // !< Reserved for future use (must be set to 0).
    }

    /// <summary>
    /// Filled in one call to xlGetDriverConfig, passed by ref.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct XLdriverConfig
    {
        public uint dllVersion;

        public uint channelCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public uint[] reserved;

        /// <summary>
        /// Always 64 slots, whatever channelCount the driver reports.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = XlConstants.XlConfigMaxChannels)]
        public XLchannelConfig[] channel;
    }

    internal static class XlPInvoke
    {
        /// <summary>
        /// Given without a path, so Windows resolves it through the normal DLL search order.
        /// </summary>
        const string DllName = "vcndrvms.dll";

        [DllImport(DllName)]
        internal static extern XlStatus xlOpenDriver();

        [DllImport(DllName)]
        internal static extern XlStatus xlCloseDriver();

        [DllImport(DllName)]
        internal static extern XlStatus xlGetDriverConfig(ref XLdriverConfig xlDriverConfig);

        /// <summary>
        /// Used for the size query, with IntPtr.Zero and zero sizes, and then to fill heap buffers.
        /// The size arguments give the stride of one element.
        /// </summary>
        [DllImport(DllName)]
        internal static extern XlStatus xlGetDriverConfigEx(
            ref XLCommonDriverConfigInt xlCommonConfigInt,
            IntPtr xlDeviceArray, uint deviceSize,
            IntPtr xlChannelArray, uint channelSize
            );

        /// <summary>
        /// Marshals the fixed 256-element wrapper structs in place of raw pointers.
        /// </summary>
        [DllImport(DllName)]
        internal static extern XlStatus xlGetDriverConfigEx(
            ref XLCommonDriverConfigInt xlCommonConfigInt,
            ref XLDeviceDrvConfigInt_Array xlDeviceArray, uint deviceSize,
            ref XLChannelDrvConfigInt_Array xlChannelArray, uint channelSize
            );

        /// <summary>
        /// dataSize goes in as the buffer capacity and comes back from the driver. buffer may be
        /// null for a size-only call; [Out] copies data back only.
        /// </summary>
        [DllImport(DllName)]
        internal static extern XlStatus xlDefaultConfigGPBRead(
            [MarshalAs(UnmanagedType.LPStr)]string objectIdent,
            ref uint dataSize,
            [Out]byte[] buffer
            );

        /// <summary>
        /// [In] copies the buffer to native memory only; nothing is copied back.
        /// </summary>
        [DllImport(DllName)]
        internal static extern XlStatus xlDefaultConfigGPBWrite(
            [MarshalAs(UnmanagedType.LPStr)] string objectIdent,
            ref uint dataSize,
            [In]byte[] buffer
            );

        [DllImport(DllName)]
        internal static extern XlStatus xlNetEthTwinklePortLed(
            [MarshalAs(UnmanagedType.LPStr)] string objectIdent
            );

        [DllImport(DllName)]
        internal static extern XlStatus xlNetEthSwitchVersion(
            [MarshalAs(UnmanagedType.LPStr)] string objectIdent,
            uint ethVer
            );

        [DllImport(DllName)]
        internal static extern XlStatus xlPopupHwConfig(
            [MarshalAs(UnmanagedType.LPStr)] string command,
            uint waitForFinish
            );

        [DllImport(DllName)]
        internal static extern XlStatus xlSetApplConfig(
            [MarshalAs(UnmanagedType.LPStr)] string appName,
            uint appChannel,
            uint hwType,
            uint hwIndex,
            uint hwChannel,
            uint busType
            );

        [DllImport(DllName)]
        internal static extern XlStatus xlEthTwinkleStatusLedEx(
            int portHandle,
            uint channelIndex
            );
    }
}
