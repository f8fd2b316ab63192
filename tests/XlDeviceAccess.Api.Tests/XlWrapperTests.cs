/*
 * Tests XlWrapper against a driver that reads a three-device table from the file "devices" in the
 * working directory and logs what it is told to "vcndrvms.log". Each test instance moves into a
 * new temp folder and writes the table there, and Dispose moves back and deletes the folder. The
 * tests check the device and channel layout derived from the table, the stored model round trip,
 * the logged text of commands, and how driver statuses become XlException.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace XlDeviceAccess.Api.Tests
{
    /// <summary>
    /// Runs XlWrapper on the driver stand-in of stubs/, which reads its device table
    /// from the current directory: each test gets a folder of its own.
    /// </summary>
    public class XlWrapperTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body changes directory, so this holds the
        /// folder that Dispose returns to.
        /// </summary>
        private readonly string startFolder = Directory.GetCurrentDirectory();
        /// <summary>
        /// The random name keeps the table, log and stored models of one test away from every other
        /// test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public XlWrapperTests()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            // Each line gives hardware type, serial number, channel count and name, so 0x39 1001 2
            // becomes a VN1630A with serial 1001 and two channels.
            File.WriteAllText("devices", "0x39 1001 2 VN1630A\n0x44 2002 4 VN5650\n0x39 3003 1 VN1630A\n");
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(startFolder);
            // The recursive delete also removes the log and whatever else the driver wrote.
            Directory.Delete(folder, true);
        }

        private static string[] Log()
        {
            // The path is relative, so it reads the log in the current test's folder, one line per
            // driver action.
            return File.ReadAllLines("vcndrvms.log");
        }

        [Fact]
        public void GetDriverConfigExReadsEveryDeviceAndChannel()
        {
            var (devices, channels) = XlWrapper.GetDriverConfigEx();

            Assert.Equal(new[] { "VN1630A", "VN5650", "VN1630A" }, devices.Select(d => MarshalHelper.FromNullTerminatedCharArray(d.name)));
            Assert.Equal(new[] { "VN1630", "VN5650", "VN1630" }, devices.Select(d => ((HardwareType)d.hwType).GetAttribute<HardwareName>().Name));
            // hwIndex counts devices of the same type: the two VN1630A get 0 and 1, the VN5650
            // gets 0.
            Assert.Equal(new uint[] { 0, 0, 1 }, devices.Select(d => d.hwIndex));
            Assert.Equal(new uint[] { 1001, 2002, 3003 }, devices.Select(d => d.serialNumber));
            // Each start is the sum of earlier channel counts: 0, 0+2=2, 2+4=6.
            Assert.Equal(new uint[] { 0, 2, 6 }, devices.Select(d => d.channelStartIndex));
            Assert.Equal(new uint[] { 2, 4, 1 }, devices.Select(d => d.channelCount));
            Assert.Equal(new uint[] { 0, 1, 2, 3, 4, 5, 6 }, channels.Select(c => c.channelIndex));
            // hwChannel restarts at 0 for each device, while channelIndex runs on across devices.
            Assert.Equal(new uint[] { 0, 1, 0, 1, 2, 3, 0 }, channels.Select(c => c.hwChannel));
            Assert.Equal(new uint[] { 0, 0, 1, 1, 1, 1, 2 }, channels.Select(c => c.deviceIndex));
        }

        [Fact]
        public void GetDriverConfigExFixedSizeFillsTheFixedArrays()
        {
            XlWrapper.GetDriverConfigExFixedSize(out var drvCfg, out var chCfg);

            // The array always has 256 entries, and those past the three devices stay zero, as the
            // trailing 0s below show.
            Assert.Equal(256, drvCfg.devices.Length);
            Assert.Equal("VN5650", MarshalHelper.FromNullTerminatedCharArray(drvCfg.devices[1].name));
            Assert.Equal(new uint[] { 1001, 2002, 3003, 0 }, drvCfg.devices.Take(4).Select(d => d.serialNumber));
            Assert.Equal(new uint[] { 2, 4, 1, 0 }, drvCfg.devices.Take(4).Select(d => d.channelCount));
            Assert.Equal(new uint[] { 0, 0, 1, 1, 1, 1, 2 }, chCfg.channels.Take(7).Select(c => c.deviceIndex));
            Assert.Equal(new uint[] { 0, 1, 0, 1, 2, 3, 0 }, chCfg.channels.Take(7).Select(c => c.hwChannel));
        }

        [Fact]
        public void GetDriverConfigListsTheChannels()
        {
            var config = XlWrapper.GetDriverConfig();

            Assert.Equal(7u, config.channelCount);
            var channel = config.channel[3];
            Assert.Equal("VN5650 Channel 2", MarshalHelper.FromNullTerminatedCharArray(channel.name));
            Assert.Equal((byte)HardwareType.VN5650, channel.hwType);
            Assert.Equal(0, channel.hwIndex);
            Assert.Equal(1, channel.hwChannel);
            Assert.Equal(3, channel.channelIndex);
            // The mask is 1 shifted by channelIndex: 1<<3 = 8 here, and 1<<6 = 64 for channel 6.
            Assert.Equal(8ul, channel.channelMask);
            Assert.Equal(2002u, channel.serialNumber);
            Assert.Equal("VN1630A Channel 1", MarshalHelper.FromNullTerminatedCharArray(config.channel[6].name));
            Assert.Equal(1, config.channel[6].hwIndex);
            Assert.Equal(64ul, config.channel[6].channelMask);
        }

        [Fact]
        public void ReadGpbModelReturnsWhatWriteGpbModelStored()
        {
            var model = new byte[] { 0x08, 0x01, 0x12, 0x03, 0x00, 0xff };

            // Models are stored per object id, so after the write serial 1001 still reads back
            // empty.
            Assert.Empty(XlWrapper.ReadGpbModel("serial:2002"));
            XlWrapper.WriteGpbModel("serial:2002", model);

            Assert.Equal(model, XlWrapper.ReadGpbModel("serial:2002"));
            Assert.Empty(XlWrapper.ReadGpbModel("serial:1001"));
        }

        [Fact]
        public void TwinklePortLedNamesThePortOfTheDevice()
        {
            XlWrapper.TwinklePortLed("serial:2002", 3);

            Assert.Equal(new[] { "twinkle port LED serial:2002/hwchannel:3" }, Log());
        }

        [Fact]
        public void SwitchEthernetVersionTellsTheDevice()
        {
            XlWrapper.SwitchEthernetVersion("serial:3003", 2);

            Assert.Equal(new[] { "switch Ethernet version serial:3003 to 2" }, Log());
        }

        [Fact]
        public void ExecuteGenericCommandHandsOnTheCommandLine()
        {
            XlWrapper.ExecuteGenericCommand("-mode=reset -serial=1001", 1);

            // The second argument 1 shows in the log as "(wait for finish)".
            Assert.Equal(new[] { "hardware config -mode=reset -serial=1001 (wait for finish)" }, Log());
        }

        [Fact]
        public void TwinkleStatusLedExNamesTheChannel()
        {
            XlWrapper.TwinkleStatusLedEx(5, 6);

            Assert.Equal(new[] { "twinkle status LED of channel 6 (port handle 5)" }, Log());
        }

        [Fact]
        public void UnknownObjectIdThrowsWrongParameter()
        {
            var exception = Assert.Throws<XlException>(() => XlWrapper.SwitchEthernetVersion("serial:9999", 1));

            Assert.Equal(XlStatus.WrongParameter, exception.Status);
            // The message is "XL-API returned: ", the status description, then " [ErrorCode: n]"
            // with the numeric status.
            Assert.Equal("XL-API returned: Wrong parameter [ErrorCode: 101]", exception.Message);
        }

        [Fact]
        public void GetDriverConfigExWithoutDeviceTableThrowsHardwareNotPresent()
        {
            // Without the table the driver reports HardwareNotPresent rather than an empty list.
            File.Delete("devices");

            var exception = Assert.Throws<XlException>(() => XlWrapper.GetDriverConfigEx());

            Assert.Equal(XlStatus.HardwareNotPresent, exception.Status);
        }

        [Fact]
        public void CharArrayWithoutTerminatingNullKeepsEveryChar()
        {
            // With no null char, the whole array becomes the string.
            Assert.Equal("VN5640", MarshalHelper.FromNullTerminatedCharArray("VN5640".ToCharArray()));
        }

        [Fact]
        public void StatusWithoutDescriptionGivesOnlyTheErrorCode()
        {
            // A status with no description leaves an empty text, hence the two spaces before the
            // bracket.
            Assert.Equal("XL-API returned:  [ErrorCode: 0]", new XlException(XlStatus.Success).Message);
            Assert.Equal("XL-API returned:  [ErrorCode: 42]", new XlException((XlStatus)42).Message);
        }
    }
}
