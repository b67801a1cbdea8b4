/*
 * Stand-in for an FTDI FT2232H and its native libraries (D2XX, FTCSPI, FTCI2C, FTCJTAG, libMPSSE),
 * for machines that have neither the chip nor FTDI's driver. It is not FTDI's code: it holds the
 * state of one dual-channel chip and answers the calls that the wrapper library makes, as the
 * project's design notes lay out. Built as libftd2xx.so; the other library names are links to it,
 * so every call of every library reaches the same channels.
 */
#include <stdint.h>
#include <string.h>
#include <stdio.h>

typedef uint32_t DWORD;
typedef int BOOL;

#define STATUS_OK 0
#define STATUS_INVALID_HANDLE 1
#define STATUS_NOT_FOUND 2
#define OPEN_BY_SERIAL_NUMBER 1
#define MODE_MPSSE 2
#define QUEUE_SIZE (1 << 18)
#define CHANNEL_COUNT 2
#define FTC_FT2232H_DEVICE_TYPE 1
#define FTC_BASE_CLOCK_HZ 12000000u
#define I2C_START_BIT 1
#define I2C_STOP_BIT 2
#define I2C_NACK_LAST_BYTE 8

/* A fault that a test sets on a channel with FTSTUB_SetFault; each open clears it. */
#define FAULT_NONE 0
#define FAULT_SILENT 1      /* the chip queues no reply to MPSSE commands */
#define FAULT_NO_SLAVE 2    /* nothing on the bus drives the data line when a bit is read */
#define FAULT_SHORT_WRITE 3 /* FT_Write takes one byte less than it is given, and reports it */

typedef struct
{
    uint8_t data[QUEUE_SIZE];
    DWORD length;
} queue;

typedef struct
{
    const char *serial;
    const char *description;
    const char *letter;
    DWORD location;
    int open;
    int bitMode;
    queue rx;
    queue slave;
    uint8_t lowValue, lowDirection, highValue, highDirection;
    DWORD clock;
    int fault;
    int transaction; /* libMPSSE: a slave is addressed and holds the bus until a stop */
} channel;

static channel channels[CHANNEL_COUNT] =
{
    { "FTSTUB1A", "Dual RS232-HS A", "A", 0x0111 },
    { "FTSTUB1B", "Dual RS232-HS B", "B", 0x0112 },
};

typedef struct
{
    DWORD Flags;
    DWORD Type;
    DWORD ID;
    DWORD LocId;
    char SerialNumber[16];
    char Description[64];
    void *ftHandle;
} device_list_info_node;

typedef struct
{
    DWORD clockRate;
    uint8_t latencyTimer;
    DWORD options;
} channel_config;

static void push(queue *q, const uint8_t *bytes, DWORD count)
{
    if (count > QUEUE_SIZE - q->length)
    {
        count = QUEUE_SIZE - q->length;
    }
    memcpy(q->data + q->length, bytes, count);
    q->length += count;
}

static void push_byte(queue *q, uint8_t value)
{
    push(q, &value, 1);
}

static DWORD take(queue *q, uint8_t *bytes, DWORD count)
{
    if (count > q->length)
    {
        count = q->length;
    }
    memcpy(bytes, q->data, count);
    memmove(q->data, q->data + count, q->length - count);
    q->length -= count;
    return count;
}

/* Reads from the slave: its FIFO first, then 0xFF, as an idle data line reads. */
static void take_from_slave(channel *c, uint8_t *bytes, DWORD count)
{
    DWORD got = take(&c->slave, bytes, count);
    memset(bytes + got, 0xFF, count - got);
}

static void open_channel(channel *c, void **handle)
{
    c->open = 1;
    c->bitMode = 0;
    c->rx.length = 0;
    c->slave.length = 0;
    c->clock = 0;
    c->fault = FAULT_NONE;
    c->transaction = 0;
    *handle = c;
}

static channel *open_channel_of(void *handle)
{
    int i;
    for (i = 0; i < CHANNEL_COUNT; i++)
    {
        if (handle == &channels[i] && channels[i].open)
        {
            return &channels[i];
        }
    }
    return NULL;
}

static DWORD open_by_name(const char *name, DWORD location, const char *letter, void **handle)
{
    int i;
    for (i = 0; i < CHANNEL_COUNT; i++)
    {
        channel *c = &channels[i];
        if (strcmp(name, c->description) == 0 && location == c->location && strcmp(letter, c->letter) == 0)
        {
            open_channel(c, handle);
            return STATUS_OK;
        }
    }
    return STATUS_NOT_FOUND;
}

static DWORD name_location_channel(DWORD index, char *name, DWORD nameSize, DWORD *location,
                                   char *letter, DWORD letterSize, DWORD *deviceType)
{
    if (index >= CHANNEL_COUNT)
    {
        return STATUS_NOT_FOUND;
    }
    snprintf(name, nameSize, "%s", channels[index].description);
    snprintf(letter, letterSize, "%s", channels[index].letter);
    *location = channels[index].location;
    *deviceType = FTC_FT2232H_DEVICE_TYPE;
    return STATUS_OK;
}

#define CHANNEL_OR_RETURN(c, handle) \
    channel *c = open_channel_of(handle); \
    if (c == NULL) return STATUS_INVALID_HANDLE

/* Runs a buffer of MPSSE commands; a command cut short by the end of the buffer is dropped. */
static void run_mpsse(channel *c, const uint8_t *bytes, DWORD count)
{
    DWORD i = 0;
    while (i < count)
    {
        uint8_t op = bytes[i++];
        DWORD rest = count - i;
        if (op >= 0x10 && op <= 0x3F)
        {
            if (op & 0x02)
            {
                if (rest < 1u + ((op & 0x10) ? 1u : 0u))
                {
                    return;
                }
                i += 1;
                if (op & 0x20)
                {
                    /* The slave holds the data line low (an ACK); with no slave, pin 1 where it
                       drives, else the pull-up, sets the line. */
                    int low = c->fault != FAULT_NO_SLAVE || ((c->lowDirection & 0x02) && !(c->lowValue & 0x02));
                    push_byte(&c->rx, low ? 0x00 : 0xFF);
                }
                if (op & 0x10)
                {
                    i += 1;
                }
            }
            else
            {
                DWORD length;
                if (rest < 2)
                {
                    return;
                }
                length = (DWORD)(bytes[i] | (bytes[i + 1] << 8)) + 1;
                i += 2;
                if (op & 0x20)
                {
                    uint8_t in[65536];
                    take_from_slave(c, in, length);
                    push(&c->rx, in, length);
                }
                if (op & 0x10)
                {
                    if (count - i < length)
                    {
                        return;
                    }
                    push(&c->slave, bytes + i, length);
                    i += length;
                }
            }
            continue;
        }
        switch (op)
        {
            case 0x80:
            case 0x82:
            case 0x86:
                if (rest < 2)
                {
                    return;
                }
                if (op == 0x80)
                {
                    c->lowValue = bytes[i];
                    c->lowDirection = bytes[i + 1];
                }
                else if (op == 0x82)
                {
                    c->highValue = bytes[i];
                    c->highDirection = bytes[i + 1];
                }
                else
                {
                    c->clock = (DWORD)(bytes[i] | (bytes[i + 1] << 8));
                }
                i += 2;
                break;
            case 0x81:
                push_byte(&c->rx, c->lowValue);
                break;
            case 0x83:
                push_byte(&c->rx, c->highValue);
                break;
            case 0x84: case 0x85: case 0x87: case 0x8A: case 0x8B:
            case 0x8C: case 0x8D: case 0x96: case 0x97:
                break;
            default:
                push_byte(&c->rx, 0xFA);
                push_byte(&c->rx, op);
                break;
        }
    }
}

/* D2XX */

DWORD FT_OpenEx(void *arg, DWORD flags, void **handle)
{
    int i;
    for (i = 0; i < CHANNEL_COUNT && flags == OPEN_BY_SERIAL_NUMBER && arg != NULL; i++)
    {
        if (strcmp((const char *)arg, channels[i].serial) == 0)
        {
            open_channel(&channels[i], handle);
            return STATUS_OK;
        }
    }
    return STATUS_NOT_FOUND;
}

DWORD FT_Close(void *handle)
{
    CHANNEL_OR_RETURN(c, handle);
    c->open = 0;
    return STATUS_OK;
}

DWORD FT_ResetDevice(void *handle)
{
    CHANNEL_OR_RETURN(c, handle);
    c->bitMode = 0;
    return STATUS_OK;
}

DWORD FT_Purge(void *handle, DWORD mask)
{
    CHANNEL_OR_RETURN(c, handle);
    if (mask & 1)
    {
        c->rx.length = 0;
    }
    return STATUS_OK;
}

DWORD FT_SetBitMode(void *handle, uint8_t mask, uint8_t mode)
{
    CHANNEL_OR_RETURN(c, handle);
    c->bitMode = mode;
    return STATUS_OK;
}

DWORD FT_Write(void *handle, const uint8_t *buffer, DWORD count, DWORD *written)
{
    CHANNEL_OR_RETURN(c, handle);
    if (c->fault == FAULT_SHORT_WRITE && count > 0)
    {
        count--;
    }
    if (c->bitMode == MODE_MPSSE)
    {
        DWORD queued = c->rx.length;
        run_mpsse(c, buffer, count);
        if (c->fault == FAULT_SILENT)
        {
            c->rx.length = queued;
        }
    }
    else
    {
        push(&c->rx, buffer, count);
    }
    *written = count;
    return STATUS_OK;
}

DWORD FT_Read(void *handle, uint8_t *buffer, DWORD count, DWORD *read)
{
    CHANNEL_OR_RETURN(c, handle);
    *read = take(&c->rx, buffer, count);
    return STATUS_OK;
}

DWORD FT_GetQueueStatus(void *handle, DWORD *rxBytes)
{
    CHANNEL_OR_RETURN(c, handle);
    *rxBytes = c->rx.length;
    return STATUS_OK;
}

DWORD FT_GetStatus(void *handle, DWORD *rxBytes, DWORD *txBytes, DWORD *events)
{
    CHANNEL_OR_RETURN(c, handle);
    *rxBytes = c->rx.length;
    *txBytes = 0;
    *events = 0;
    return STATUS_OK;
}

#define ACCEPT(name, ...) \
    DWORD name(void *handle, __VA_ARGS__) \
    { \
        CHANNEL_OR_RETURN(c, handle); \
        (void)c; \
        return STATUS_OK; \
    }

ACCEPT(FT_SetUSBParameters, DWORD inSize, DWORD outSize)
ACCEPT(FT_SetChars, uint8_t eventChar, uint8_t eventEnable, uint8_t errorChar, uint8_t errorEnable)
ACCEPT(FT_SetTimeouts, DWORD readTimeout, DWORD writeTimeout)
ACCEPT(FT_SetLatencyTimer, uint8_t latency)
ACCEPT(FT_SetBaudRate, DWORD baudRate)
ACCEPT(FT_SetDataCharacteristics, uint8_t wordLength, uint8_t stopBits, uint8_t parity)
ACCEPT(FT_SetFlowControl, uint16_t flowControl, uint8_t xon, uint8_t xoff)

DWORD FT_CyclePort(void *handle)
{
    CHANNEL_OR_RETURN(c, handle);
    (void)c;
    return STATUS_OK;
}

/* Not a D2XX call: lets a test give the channel with this serial number a fault until it is
   opened again. */
void FTSTUB_SetFault(const char *serial, int fault)
{
    int i;
    for (i = 0; i < CHANNEL_COUNT; i++)
    {
        if (strcmp(serial, channels[i].serial) == 0)
        {
            channels[i].fault = fault;
        }
    }
}

/* FTCSPI */

DWORD SPI_GetNumHiSpeedDevices(DWORD *count)
{
    *count = CHANNEL_COUNT;
    return STATUS_OK;
}

DWORD SPI_GetHiSpeedDeviceNameLocIDChannel(DWORD index, char *name, DWORD nameSize, DWORD *location,
                                           char *letter, DWORD letterSize, DWORD *deviceType)
{
    return name_location_channel(index, name, nameSize, location, letter, letterSize, deviceType);
}

DWORD SPI_OpenHiSpeedDevice(const char *name, DWORD location, const char *letter, void **handle)
{
    return open_by_name(name, location, letter, handle);
}

DWORD SPI_InitDevice(void *handle, DWORD divisor)
{
    CHANNEL_OR_RETURN(c, handle);
    c->clock = divisor;
    return STATUS_OK;
}

DWORD SPI_GetClock(DWORD divisor, DWORD *hertz)
{
    *hertz = FTC_BASE_CLOCK_HZ / ((1 + divisor) * 2);
    return STATUS_OK;
}

DWORD SPI_SetClock(void *handle, DWORD divisor, DWORD *hertz)
{
    CHANNEL_OR_RETURN(c, handle);
    c->clock = divisor;
    return SPI_GetClock(divisor, hertz);
}

DWORD SPI_WriteHiSpeedDevice(void *handle, void *startCondition, BOOL msbFirst, BOOL posEdge,
                             DWORD controlBits, const uint8_t *control, DWORD controlBytes,
                             BOOL writeDataBits, DWORD dataBits, const uint8_t *data, DWORD dataBytes,
                             void *waitWriteComplete, void *highPins)
{
    CHANNEL_OR_RETURN(c, handle);
    if (writeDataBits)
    {
        push(&c->slave, data, dataBytes);
    }
    return STATUS_OK;
}

DWORD SPI_ReadHiSpeedDevice(void *handle, void *startCondition, BOOL controlMsbFirst, BOOL controlPosEdge,
                            DWORD controlBits, const uint8_t *control, DWORD controlBytes,
                            BOOL dataMsbFirst, BOOL dataPosEdge, DWORD dataBits, uint8_t *buffer,
                            DWORD *bytesReturned, void *highPins)
{
    CHANNEL_OR_RETURN(c, handle);
    *bytesReturned = (dataBits + 7) / 8;
    take_from_slave(c, buffer, *bytesReturned);
    return STATUS_OK;
}

DWORD SPI_Close(void *handle)
{
    return FT_Close(handle);
}

/* FTCI2C */

DWORD I2C_GetNumHiSpeedDevices(DWORD *count)
{
    return SPI_GetNumHiSpeedDevices(count);
}

DWORD I2C_GetHiSpeedDeviceNameLocIDChannel(DWORD index, char *name, DWORD nameSize, DWORD *location,
                                           char *letter, DWORD letterSize, DWORD *deviceType)
{
    return name_location_channel(index, name, nameSize, location, letter, letterSize, deviceType);
}

DWORD I2C_OpenHiSpeedDevice(const char *name, DWORD location, const char *letter, void **handle)
{
    return open_by_name(name, location, letter, handle);
}

DWORD I2C_InitDevice(void *handle, DWORD divisor)
{
    return SPI_InitDevice(handle, divisor);
}

DWORD I2C_Write(void *handle, const uint8_t *control, DWORD controlBytes, BOOL controlAck,
                DWORD controlAckTimeout, BOOL stopCondition, DWORD writeType, const uint8_t *data,
                DWORD dataBytes, BOOL dataAck, DWORD dataAckTimeout, void *pageWriteData)
{
    CHANNEL_OR_RETURN(c, handle);
    push(&c->slave, data, dataBytes);
    return STATUS_OK;
}

DWORD I2C_Read(void *handle, const uint8_t *control, DWORD controlBytes, BOOL controlAck,
               DWORD controlAckTimeout, DWORD readType, uint8_t *buffer, DWORD dataBytes)
{
    CHANNEL_OR_RETURN(c, handle);
    take_from_slave(c, buffer, dataBytes);
    return STATUS_OK;
}

DWORD I2C_Close(void *handle)
{
    return FT_Close(handle);
}

/* libMPSSE */

DWORD I2C_GetNumChannels(DWORD *count)
{
    *count = CHANNEL_COUNT;
    return STATUS_OK;
}

DWORD I2C_GetChannelInfo(DWORD index, device_list_info_node *node)
{
    if (index >= CHANNEL_COUNT)
    {
        return STATUS_NOT_FOUND;
    }
    memset(node, 0, sizeof(*node));
    node->Flags = 2;
    node->Type = 6;
    node->ID = 0x04036010;
    node->LocId = channels[index].location;
    snprintf(node->SerialNumber, sizeof(node->SerialNumber), "%s", channels[index].serial);
    snprintf(node->Description, sizeof(node->Description), "%s", channels[index].description);
    return STATUS_OK;
}

DWORD I2C_OpenChannel(DWORD index, void **handle)
{
    if (index >= CHANNEL_COUNT)
    {
        return STATUS_NOT_FOUND;
    }
    open_channel(&channels[index], handle);
    return STATUS_OK;
}

DWORD I2C_InitChannel(void *handle, const channel_config *config)
{
    CHANNEL_OR_RETURN(c, handle);
    c->clock = config->clockRate;
    return STATUS_OK;
}

/* A start addresses the slave; a transfer with neither a start nor an addressed slave moves
   nothing. A stop releases the bus, except after a read whose last byte was ACKed: the slave
   then goes on driving the data line and misses the stop. */
static DWORD begin_transfer(channel *c, DWORD options, DWORD *transferred)
{
    *transferred = 0;
    if (options & I2C_START_BIT)
    {
        c->transaction = 1;
    }
    return c->transaction ? STATUS_OK : STATUS_NOT_FOUND;
}

DWORD I2C_DeviceWrite(void *handle, DWORD address, DWORD count, const uint8_t *buffer,
                      DWORD *transferred, DWORD options)
{
    DWORD status;
    CHANNEL_OR_RETURN(c, handle);
    status = begin_transfer(c, options, transferred);
    if (status != STATUS_OK)
    {
        return status;
    }
    push(&c->slave, buffer, count);
    *transferred = count;
    c->transaction = !(options & I2C_STOP_BIT);
    return STATUS_OK;
}

DWORD I2C_DeviceRead(void *handle, DWORD address, DWORD count, uint8_t *buffer,
                     DWORD *transferred, DWORD options)
{
    DWORD status;
    CHANNEL_OR_RETURN(c, handle);
    status = begin_transfer(c, options, transferred);
    if (status != STATUS_OK)
    {
        return status;
    }
    take_from_slave(c, buffer, count);
    *transferred = count;
    c->transaction = !(options & I2C_STOP_BIT) || !(options & I2C_NACK_LAST_BYTE);
    return STATUS_OK;
}

DWORD I2C_CloseChannel(void *handle)
{
    return FT_Close(handle);
}

/* FTCJTAG GPIO: a pin structure is a row of BOOLs, a direction and level pair per pin when it
   sets, a level alone when it reads. The low group's pins are bits 4-7 of the low pin byte, the
   high group's pins bits 0 upwards of the high pin byte. */

static void set_pins(uint8_t *value, uint8_t *direction, int firstBit, int pins, const BOOL *pairs)
{
    int pin;
    for (pin = 0; pin < pins; pin++)
    {
        uint8_t bit = (uint8_t)(1 << (firstBit + pin));
        *direction = pairs[2 * pin] ? (*direction | bit) : (*direction & ~bit);
        *value = pairs[2 * pin + 1] ? (*value | bit) : (*value & ~bit);
    }
}

static void get_pins(uint8_t value, int firstBit, int pins, BOOL *levels)
{
    int pin;
    for (pin = 0; pin < pins; pin++)
    {
        levels[pin] = (value >> (firstBit + pin)) & 1;
    }
}

static DWORD set_gpios(void *handle, BOOL controlLow, const BOOL *low, BOOL controlHigh,
                       const BOOL *high, int highPins)
{
    CHANNEL_OR_RETURN(c, handle);
    if (controlLow)
    {
        set_pins(&c->lowValue, &c->lowDirection, 4, 4, low);
    }
    if (controlHigh)
    {
        set_pins(&c->highValue, &c->highDirection, 0, highPins, high);
    }
    return STATUS_OK;
}

static DWORD get_gpios(void *handle, BOOL controlLow, BOOL *low, BOOL controlHigh, BOOL *high,
                       int highPins)
{
    CHANNEL_OR_RETURN(c, handle);
    if (controlLow)
    {
        get_pins(c->lowValue, 4, 4, low);
    }
    if (controlHigh)
    {
        get_pins(c->highValue, 0, highPins, high);
    }
    return STATUS_OK;
}

DWORD JTAG_SetGPIOs(void *handle, BOOL controlLow, const BOOL *low, BOOL controlHigh, const BOOL *high)
{
    return set_gpios(handle, controlLow, low, controlHigh, high, 4);
}

DWORD JTAG_GetGPIOs(void *handle, BOOL controlLow, BOOL *low, BOOL controlHigh, BOOL *high)
{
    return get_gpios(handle, controlLow, low, controlHigh, high, 4);
}

DWORD JTAG_SetHiSpeedDeviceGPIOs(void *handle, BOOL controlLow, const BOOL *low, BOOL controlHigh,
                                 const BOOL *high)
{
    return set_gpios(handle, controlLow, low, controlHigh, high, 8);
}

DWORD JTAG_GetHiSpeedDeviceGPIOs(void *handle, BOOL controlLow, BOOL *low, BOOL controlHigh, BOOL *high)
{
    return get_gpios(handle, controlLow, low, controlHigh, high, 8);
}
