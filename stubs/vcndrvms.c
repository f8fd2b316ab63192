/*
 * Stand-in for the XL device driver vcndrvms.dll and the hardware behind it,
 * which cannot be had on Linux. It exports the ten functions that XlWrapper
 * calls and answers them from plain files in its folder: the folder named by
 * the environment variable VCNDRVMS_DIR, else the current directory.
 *   devices         the hardware, one line a device: <hwType> <serialNumber> <channelCount> <name>
 *   model-<serial>  a device's default-config model
 *   vcndrvms.log    one line for each LED twinkle, Ethernet version switch and hardware-config command
 * An object id names a device by its serial number: serial:<serialNumber>
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned char u8;
typedef unsigned short u16;
typedef unsigned int u32;
typedef unsigned long long u64;

enum { Success = 0, WrongParameter = 101, HardwareNotPresent = 129, InsufficientBuffer = 135, InvalidHandle = 155, Error = 255 };

/* The structs of XlInterop.cs, byte for byte */
#pragma pack(push, 1)
typedef struct
{
    u32 busType;
    u8 raw[28];
} XLbusParams;

typedef struct
{
    u64 dllVersion;
    u32 deviceCount, channelCount, deviceCfgSizeDll, channelCfgSizeDll, reserved[10];
} XLCommonDriverConfigInt;

typedef struct
{
    char name[48];
    u32 hwType, hwIndex, serialNumber, articleNumber;
    u64 driverVersion, fpgaVersion, fpga2Version, fwVersion, fw2Version, bcVersion;
    u32 hwRevision, loggerStorageInfo;
    u64 loggerFwVersion, loggerFpgaVersion;
    int rxCycleTimeMode;
    u32 connectionInfo, specialDeviceStatus, channelStartIndex, channelCount;
    u32 remoteDeviceStartIndex, remoteDeviceCount, isRemoteDevice, regionCode;
    int maxDeviceTemperature;
    u32 fpgaBuildTime, fpgaImgNr;
    int temperatureLimit, currentTemperature, overTemperature;
    u32 bootocodeBuildTime, firmwareBuildTime, driverBuildTime, configStatus, gpbVersion;
} XLDeviceDrvConfigInt;

typedef struct
{
    u32 hwChannel, channelIndex, deviceIndex, remoteChannelIndex, interfaceVersion, isOnBus;
    u64 channelCapabilities, channelCapabilities2, channelBusCapabilities, channelBusActiveCapabilities, connectedBusType;
    XLbusParams busParams;
    u32 currentlyAvailableTimestamps;
    char trxName[48];
    u32 trxType, trxConfigError, trxHwRevision;
    u64 trxFwVersion;
    u32 trxSpecialCabFlags, trxDominantTimeout, trxDominantRecessiveDelay, trxRecessiveDominantDelay;
    u32 trxMinimalSupplyVoltage, trxMaximalSupplyVoltage, trxMaximalBaudrate, trxBreakOffset, trxDelimiterOffset, trxDisturbanceDelay;
} XLChannelDrvConfigInt;

typedef struct
{
    char name[32];
    u8 hwType, hwIndex, hwChannel;
    u16 transceiverType, transceiverState, configError;
    u8 channelIndex;
    u64 channelMask;
    u32 channelCapabilities, channelBusCapabilities;
    u8 isOnBus;
    u32 connectedBusType;
    XLbusParams busParams;
    u32 doNotUse, driverVersion, interfaceVersion, raw_data[10], serialNumber, articleNumber;
    char transceiverName[32];
    u32 specialCabFlags, dominantTimeout;
    u8 dominantRecessiveDelay, recessiveDominantDelay, connectionInfo, currentlyAvailableTimestamps;
    u16 minimalSupplyVoltage, maximalSupplyVoltage;
    u32 maximalBaudrate;
    u8 fpgaCoreCapabilities, specialDeviceStatus;
    u16 channelBusActiveCapabilities, breakOffset, delimiterOffset;
    u32 reserved[3];
} XLchannelConfig;

typedef struct
{
    u32 dllVersion, channelCount, reserved[10];
    XLchannelConfig channel[64];
} XLdriverConfig;
#pragma pack(pop)

_Static_assert(sizeof(XLCommonDriverConfigInt) == 64 && sizeof(XLDeviceDrvConfigInt) == 216
    && sizeof(XLChannelDrvConfigInt) == 208 && sizeof(XLchannelConfig) == 227 && sizeof(XLdriverConfig) == 14576,
    "the structs differ from XlInterop.cs");

typedef struct
{
    int hwType;
    u32 serialNumber, channelCount;
    char name[48];
} Device;

static Device devices[256];
static int deviceCount;

static const char *path(const char *file)
{
    static char buffer[4096];
    const char *folder = getenv("VCNDRVMS_DIR");
    snprintf(buffer, sizeof buffer, "%s/%s", folder && *folder ? folder : ".", file);
    return buffer;
}

/* Reads the device table; 0 when there is none */
static int load(void)
{
    char line[256];
    FILE *table = fopen(path("devices"), "r");
    if (!table)
    {
        return 0;
    }
    deviceCount = 0;
    while (deviceCount < 256 && fgets(line, sizeof line, table))
    {
        Device *device = &devices[deviceCount];
        if (sscanf(line, "%i %u %u %47[^\r\n]", &device->hwType, &device->serialNumber, &device->channelCount, device->name) == 4)
        {
            deviceCount++;
        }
    }
    fclose(table);
    return 1;
}

static u32 channelTotal(void)
{
    u32 total = 0;
    for (int d = 0; d < deviceCount; d++)
    {
        total += devices[d].channelCount;
    }
    return total;
}

/* Counts the devices of the same type before device d */
static u32 hwIndex(int d)
{
    u32 index = 0;
    for (int i = 0; i < d; i++)
    {
        index += devices[i].hwType == devices[d].hwType;
    }
    return index;
}

/* Finds the device that the object id names; with port, the id ends in /hwchannel:<port> */
static short find(const char *id, int *port, Device **device)
{
    u32 serialNumber;
    int length = -1, portLength = -1;
    if (!load())
    {
        return HardwareNotPresent;
    }
    sscanf(id, "serial:%u%n", &serialNumber, &length);
    if (length >= 0 && port)
    {
        sscanf(id + length, "/hwchannel:%d%n", port, &portLength);
        length = portLength >= 0 ? length + portLength : -1;
    }
    for (int d = 0; length >= 0 && id[length] == '\0' && d < deviceCount; d++)
    {
        if (devices[d].serialNumber == serialNumber && (!port || (*port >= 0 && (u32)*port < devices[d].channelCount)))
        {
            *device = &devices[d];
            return Success;
        }
    }
    return WrongParameter;
}

static short logLine(const char *format, ...)
{
    va_list arguments;
    FILE *log = fopen(path("vcndrvms.log"), "a");
    if (!log)
    {
        return Error;
    }
    va_start(arguments, format);
    vfprintf(log, format, arguments);
    va_end(arguments);
    fputc('\n', log);
    fclose(log);
    return Success;
}

static const char *modelFile(const Device *device)
{
    static char file[32];
    snprintf(file, sizeof file, "model-%u", device->serialNumber);
    return path(file);
}

short xlOpenDriver(void)
{
    return load() ? Success : HardwareNotPresent;
}

short xlCloseDriver(void)
{
    return Success;
}

short xlGetDriverConfig(XLdriverConfig *config)
{
    u32 index = 0;
    if (!load())
    {
        return HardwareNotPresent;
    }
    memset(config, 0, sizeof *config);
    for (int d = 0; d < deviceCount; d++)
    {
        for (u32 c = 0; c < devices[d].channelCount && index < 64; c++, index++)
        {
            XLchannelConfig *channel = &config->channel[index];
            snprintf(channel->name, sizeof channel->name, "%s Channel %u", devices[d].name, c + 1);
            channel->hwType = devices[d].hwType;
            channel->hwIndex = hwIndex(d);
            channel->hwChannel = c;
            channel->channelIndex = index;
            channel->channelMask = 1ULL << index;
            channel->serialNumber = devices[d].serialNumber;
        }
    }
    config->channelCount = index;
    return Success;
}

/* deviceSize and channelSize are the size of one element; the common struct's counts say how many the arrays hold */
short xlGetDriverConfigEx(XLCommonDriverConfigInt *common, char *deviceArray, u32 deviceSize, char *channelArray, u32 channelSize)
{
    u32 devicesHeld = common->deviceCount, channelsHeld = common->channelCount, channel = 0;
    if (!load())
    {
        return HardwareNotPresent;
    }
    common->deviceCount = deviceCount;
    common->channelCount = channelTotal();
    common->deviceCfgSizeDll = sizeof(XLDeviceDrvConfigInt);
    common->channelCfgSizeDll = sizeof(XLChannelDrvConfigInt);
    if (!deviceArray || !channelArray || devicesHeld < common->deviceCount || channelsHeld < common->channelCount)
    {
        return InsufficientBuffer;
    }
    for (int d = 0; d < deviceCount; d++)
    {
        XLDeviceDrvConfigInt device = { 0 };
        strcpy(device.name, devices[d].name);
        device.hwType = devices[d].hwType;
        device.hwIndex = hwIndex(d);
        device.serialNumber = devices[d].serialNumber;
        device.channelStartIndex = channel;
        device.channelCount = devices[d].channelCount;
        memcpy(deviceArray + (size_t)d * deviceSize, &device, deviceSize < sizeof device ? deviceSize : sizeof device);
        for (u32 c = 0; c < devices[d].channelCount; c++, channel++)
        {
            XLChannelDrvConfigInt config = { 0 };
            config.hwChannel = c;
            config.channelIndex = channel;
            config.deviceIndex = d;
            memcpy(channelArray + (size_t)channel * channelSize, &config, channelSize < sizeof config ? channelSize : sizeof config);
        }
    }
    return Success;
}

short xlDefaultConfigGPBRead(const char *objectIdent, u32 *dataSize, u8 *buffer)
{
    Device *device;
    FILE *model;
    long size = 0;
    short status = find(objectIdent, NULL, &device);
    if (status != Success)
    {
        return status;
    }
    if ((model = fopen(modelFile(device), "rb")))
    {
        fseek(model, 0, SEEK_END);
        size = ftell(model);
        rewind(model);
    }
    if (size > (buffer ? (long)*dataSize : 0))
    {
        status = InsufficientBuffer;
    }
    else if (model)
    {
        fread(buffer, 1, size, model);
    }
    if (model)
    {
        fclose(model);
    }
    *dataSize = size;
    return status;
}

short xlDefaultConfigGPBWrite(const char *objectIdent, u32 *dataSize, const u8 *buffer)
{
    Device *device;
    FILE *model;
    short status = find(objectIdent, NULL, &device);
    if (status != Success)
    {
        return status;
    }
    if (!(model = fopen(modelFile(device), "wb")))
    {
        return Error;
    }
    fwrite(buffer, 1, *dataSize, model);
    fclose(model);
    return Success;
}

short xlNetEthTwinklePortLed(const char *objectIdent)
{
    Device *device;
    int port;
    short status = find(objectIdent, &port, &device);
    return status != Success ? status : logLine("twinkle port LED %s", objectIdent);
}

short xlNetEthSwitchVersion(const char *objectIdent, u32 ethVer)
{
    Device *device;
    short status = find(objectIdent, NULL, &device);
    return status != Success ? status : logLine("switch Ethernet version %s to %u", objectIdent, ethVer);
}

short xlPopupHwConfig(const char *command, u32 waitForFinish)
{
    return logLine("hardware config %s%s", command, waitForFinish ? " (wait for finish)" : "");
}

short xlEthTwinkleStatusLedEx(int portHandle, u32 channelIndex)
{
    if (!load())
    {
        return HardwareNotPresent;
    }
    if (portHandle < 0)
    {
        return InvalidHandle;
    }
    if (channelIndex >= channelTotal())
    {
        return WrongParameter;
    }
    return logLine("twinkle status LED of channel %u (port handle %d)", channelIndex, portHandle);
}
