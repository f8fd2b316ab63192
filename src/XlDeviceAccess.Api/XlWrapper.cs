/*
 * Static wrappers over native driver calls that turn failing XlStatus values into an XlException.
 * Most public methods wrap one call between xlOpenDriver and an xlCloseDriver in finally, so the
 * driver is closed even when they throw. GetDriverConfigExFixedSize and GetDriverConfig neither
 * open nor close it. GetDriverConfigEx and ReadGpbModel first ask for a size, then fill buffers
 * allocated to match it.
 */
using System;
using System.Runtime.InteropServices;

namespace XlDeviceAccess.Api
{
    public static class XlWrapper
    {
        /// <summary>
        /// Returns device and channel records as managed arrays. The counts come from a probing
        /// call; unmanaged buffers sized count × struct size are filled by a second call and copied
        /// out element by element.
        /// </summary>
        public static Tuple<XLDeviceDrvConfigInt[], XLChannelDrvConfigInt[]> GetDriverConfigEx()
        {
            OpenDriver();
            var commonConfigInt = new XLCommonDriverConfigInt();
            // With null buffers and zero sizes this call only probes; the counts it leaves in
            // commonConfigInt size the buffers below.
            var status = XlPInvoke.xlGetDriverConfigEx(ref commonConfigInt, IntPtr.Zero, 0, IntPtr.Zero, 0);
            switch (status)
            {
                // InsufficientBuffer is expected here because no buffers were passed, so it is
                // treated like Success.
                case XlStatus.InsufficientBuffer:
                case XlStatus.Success:
                    {
                        var drvCfgSize = Marshal.SizeOf<XLDeviceDrvConfigInt>();
                        // E.g. 3 devices get 3 × drvCfgSize bytes; Pack = 1 leaves no padding
                        // between fields.
                        var pDevice = Marshal.AllocHGlobal(drvCfgSize * (int)commonConfigInt.deviceCount);

                        var chCfgSize = Marshal.SizeOf<XLChannelDrvConfigInt>();
                        var pChannel = Marshal.AllocHGlobal(chCfgSize * (int)commonConfigInt.channelCount);

                        try
                        {
                            // Per-element sizes, not totals, are passed; the counts set by the
                            // first call stay in commonConfigInt.
                            status = XlPInvoke.xlGetDriverConfigEx(
                                ref commonConfigInt,
                                pDevice, (uint)drvCfgSize,
                                pChannel, (uint)chCfgSize
                                );

                            if (status != XlStatus.Success)
                            {
                                throw new XlException(status);
                            }

                            var drvCfgs = new XLDeviceDrvConfigInt[commonConfigInt.deviceCount];
                            for (var i = 0; i < drvCfgs.Length; i++)
                            {
                                // Element i starts at pDevice + i × drvCfgSize, e.g. the third
                                // device at offset 2 × drvCfgSize.
                                drvCfgs[i] = Marshal.PtrToStructure<XLDeviceDrvConfigInt>(IntPtr.Add(pDevice, (i * drvCfgSize)));
                            }

                            var chCfgs = new XLChannelDrvConfigInt[commonConfigInt.channelCount];
                            for (var i = 0; i < chCfgs.Length; i++)
                            {
                                chCfgs[i] = Marshal.PtrToStructure<XLChannelDrvConfigInt>(IntPtr.Add(pChannel, (i * chCfgSize)));
                            }

                            // The arrays are managed copies, so they stay valid after finally
                            // frees the unmanaged buffers.
                            return Tuple.Create(drvCfgs, chCfgs);
                        }
                        finally
                        {
                            // Frees both buffers and closes the driver whether the copy returned
                            // or threw.
                            Marshal.FreeHGlobal(pDevice);
                            Marshal.FreeHGlobal(pChannel);
                            XlPInvoke.xlCloseDriver();
                        }
                    }
                // Any other status from the probing call throws before any buffer is allocated.
                default:
                    throw new XlException(status);
            }
        }

        /// <summary>
        /// Fills two fixed 256-entry arrays in one call instead of probing first; this method does
        /// not open or close the driver.
        /// </summary>
        public static void GetDriverConfigExFixedSize(out XLDeviceDrvConfigInt_Array drvCfg, out XLChannelDrvConfigInt_Array chCfg)
        {
            chCfg = new XLChannelDrvConfigInt_Array();
            drvCfg = new XLDeviceDrvConfigInt_Array();
            // Counts of 256 match the SizeConst of both array structs.
            var commonConfigInt = new XLCommonDriverConfigInt
            {
                deviceCount = 256,
                channelCount = 256
            };
            var drvCfgSize = Marshal.SizeOf(typeof(XLDeviceDrvConfigInt));
            var chCfgSize = Marshal.SizeOf(typeof(XLChannelDrvConfigInt));
            var status = XlPInvoke.xlGetDriverConfigEx(ref commonConfigInt, ref drvCfg, (uint)drvCfgSize, ref chCfg, (uint)chCfgSize);

            if (status != XlStatus.Success)
            {
                throw new XlException(status);
            }
        }

        /// <summary>
        /// Throws XlException when the driver cannot be opened; GetDriverConfigEx calls it before
        /// its probing call.
        /// </summary>
        internal static void OpenDriver()
        {
            var status = XlPInvoke.xlOpenDriver();
            if (status != XlStatus.Success)
            {
                throw new XlException(status);
            }
        }

        /// <summary>
        /// Reads up to XlConfigMaxChannels channel entries into the fixed XLdriverConfig; it does
        /// not open or close the driver.
        /// </summary>
        public static XLdriverConfig GetDriverConfig()
        {
            XLdriverConfig driverConfig = new XLdriverConfig();
            var status = XlPInvoke.xlGetDriverConfig(ref driverConfig);
            if (status != XlStatus.Success)
            {
                throw new XlException(status);
            }

            return driverConfig;
        }

        /// <summary>
        /// Returns the model bytes for objectId by asking for the length with a null buffer, then
        /// reading into a buffer of that length.
        /// </summary>
        public static byte[] ReadGpbModel(string objectId)
        {
            XlPInvoke.xlOpenDriver();
            try
            {
                uint length = 0;
                var status = XlPInvoke.xlDefaultConfigGPBRead(objectId, ref length, null);
                switch (status)
                {
                    case XlStatus.Success:
                    // InsufficientBuffer is expected from the null-buffer call, whose length
                    // output sizes the buffer.
                    case XlStatus.InsufficientBuffer:
                        {
                            var buffer = new byte[length];
                            status = XlPInvoke.xlDefaultConfigGPBRead(objectId, ref length, buffer);
                            if (status != XlStatus.Success)
                            {
                                throw new XlException(status);
                            }

                            // Resizes to the length reported by the second call, so the result
                            // holds exactly that many bytes.
                            Array.Resize(ref buffer, (int)length);

                            return buffer;
                        }
                    default:
                        throw new XlException(status);
                }
            }
            finally
            {
                XlPInvoke.xlCloseDriver();
            }
        }

        /// <summary>
        /// A null buffer throws at buffer.Length, before the native call; finally still closes the
        /// driver.
        /// </summary>
        public static void WriteGpbModel(string objectId, byte[] buffer)
        {
            XlPInvoke.xlOpenDriver();
            try
            {
                var length = (uint)buffer.Length;
                var status = XlPInvoke.xlDefaultConfigGPBWrite(objectId, ref length, buffer);
                if (status != XlStatus.Success)
                {
                    throw new XlException(status);
                }
            }
            finally
            {
                XlPInvoke.xlCloseDriver();
            }
        }

        public static void TwinklePortLed(string objectId, int portIndex)
        {
            XlPInvoke.xlOpenDriver();
            try
            {
                // E.g. objectId "X" and portIndex 2 give "X/hwchannel:2".
                var objectIdent = objectId + string.Format("/hwchannel:{0}", portIndex);
                var status = XlPInvoke.xlNetEthTwinklePortLed(objectIdent);
                if (status != XlStatus.Success)
                {
                    throw new XlException(status);
                }
            }
            finally
            {
                XlPInvoke.xlCloseDriver();
            }
        }

        public static void SwitchEthernetVersion(string objectId, uint version)
        {
            XlPInvoke.xlOpenDriver();
            try
            {
                var status = XlPInvoke.xlNetEthSwitchVersion(objectId, version);
                if (status != XlStatus.Success)
                {
                    throw new XlException(status);
                }
            }
            finally
            {
                XlPInvoke.xlCloseDriver();
            }
        }

        /// <summary>
        /// Forwards arguments as the command string of xlPopupHwConfig; waitForFinish is passed
        /// through unchanged.
        /// </summary>
        public static void ExecuteGenericCommand(string arguments, uint waitForFinish)
        {
            XlPInvoke.xlOpenDriver();
            try
            {
                var status = XlPInvoke.xlPopupHwConfig(arguments, waitForFinish);
                if (status != XlStatus.Success)
                {
                    throw new XlException(status);
                }
            }
            finally
            {
                XlPInvoke.xlCloseDriver();
            }
        }

        /// <summary>
        /// Both arguments pass straight to the native call.
        /// </summary>
        public static void TwinkleStatusLedEx(int portHandle, uint channelIndex)
        {
            XlPInvoke.xlOpenDriver();
            try
            {
                var status = XlPInvoke.xlEthTwinkleStatusLedEx(portHandle, channelIndex);
                if (status != XlStatus.Success)
                {
                    throw new XlException(status);
                }
            }
            finally
            {
                XlPInvoke.xlCloseDriver();
            }
        }
    }
}
