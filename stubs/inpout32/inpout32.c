/*
 * Stand-in for the inpout32 port-I/O driver DLL (inpout32.dll) that 005 PortIOLibrary,
 * 010 LEDBarLibrary and 015 OCFanKnobLibrary call. Built by gcc into libinpout32.so, which Mono
 * loads for [DllImport("inpout32.dll")]. There is no port I/O here: the library keeps a 64 KiB port
 * space of its own (one per process) and plays the devices that the suite's code talks to:
 *   - SMBus host controllers at 0xF000 and 0xF040 (status +0, start +2, command/offset +3,
 *     slave address +4, data0/count +5, data1 +6, block data +7, block mode +13), with two slave
 *     devices, the LED controllers at addresses 0x52 and 0x5C (Fintek), each holding 256 byte
 *     registers and a block per command.
 *     Bit 0 of the slave address selects a read, as on the bus; a slave that is not there sets the
 *     device-error bit 2 of the status port.
 *   - the embedded controller behind its page/index/data ports 0xA00/0xA01/0xA02 (256 pages of 256
 *     bytes), and the Super-I/O hardware monitor behind its address/data ports 0x295/0x296 (bank in
 *     register 0x4E), both holding the fan registers of 015's IO controllers: two fans (channels 0
 *     and 1) whose duty follows their smart-fan table (page 0x10+n) at the temperature in page 1
 *     (0x30+n, writable here to play a warmer or cooler sensor), with rpm and duty read back in page
 *     1; and the GPIO hardware button, whose state bit (page 0x0C, 0x20 bit 0) turns over at each
 *     pulse of bit 0 of page 0x0C, 0x21.
 * Every other port reads back what was last written to it.
 */
#include <string.h>

#define SMB_STATUS 0
#define SMB_CONTROL 2
#define SMB_COMMAND 3
#define SMB_ADDRESS 4
#define SMB_DATA0 5
#define SMB_DATA1 6
#define SMB_BLOCK 7

#define ST_DONE 0x02
#define ST_DEVERR 0x04
#define ST_BYTE_DONE 0x80

#define EC_PAGE 0xA00
#define EC_INDEX 0xA01
#define EC_DATA 0xA02
#define HWM_ADDRESS 0x295
#define HWM_DATA 0x296
#define HWM_BANK 0x4E
#define FAN_STATUS 0x01
#define FAN_TABLE 0x10
#define BUTTON_PAGE 0x0C

struct slave
{
    int address;
    unsigned char regs[256];
    unsigned char blocks[256][33]; /* [0] is the length */
};

struct host
{
    int base;
    struct slave *target;
    int offset;
    int writing, count, pos; /* block write in progress */
    unsigned char buffer[32];
    int readPos;             /* block read position */
};

static unsigned char ports[65536];
static unsigned char ec[256][256];
static int hwm_bank;
static const int fan_max_rpm[8] = { 2000, 1500 };

static int fan_duty(int n)
{
    unsigned char *table = ec[FAN_TABLE + n];
    int count = table[0x10], temp = ec[FAN_STATUS][0x30 + n], i;
    if (count == 0 || count > 8)
        return 0x80;
    if (table[0x12] != 0 && temp >= table[0x12])
        return table[0x13];
    if (temp <= table[0])
        return table[8];
    for (i = 1; i < count; i++)
        if (temp <= table[i])
            return table[7 + i] + (table[8 + i] - table[7 + i]) * (temp - table[i - 1]) / (table[i] - table[i - 1]);
    return table[7 + count];
}

/* The fan registers: status computed on read, the button turned over by a pulse. */
static int fan_read(int page, int index)
{
    int n, rpm;
    if (ec[FAN_STATUS][0x30] == 0)
    {
        ec[FAN_STATUS][0x30] = 45;
        ec[FAN_STATUS][0x31] = 38;
    }
    if (page != FAN_STATUS || index >= 0x30)
        return ec[page][index];
    n = index < 0x10 ? index / 2 : index & 0x0F;
    if (n >= 8)
        return 0;
    rpm = fan_max_rpm[n] * fan_duty(n) / 255;
    if (index < 0x10)
        return (index & 1) ? (rpm & 0xFF) : (rpm >> 8);
    if (index >= 0x20)
        return rpm > 0 ? fan_duty(n) : 0;
    return ec[page][index];
}

static void fan_write(int page, int index, int data)
{
    if (page == BUTTON_PAGE && index == 0x21 && (ec[page][index] & 1) && !(data & 1))
        ec[BUTTON_PAGE][0x20] ^= 1;
    ec[page][index] = (unsigned char)data;
}
static struct slave slaves[] = { { 0x52 }, { 0x5C } };
static struct host hosts[] = { { 0xF000 }, { 0xF040 } };

static struct slave *find_slave(int address)
{
    for (unsigned i = 0; i < sizeof(slaves) / sizeof(slaves[0]); i++)
        if (slaves[i].address == (address & 0xFE))
            return &slaves[i];
    return 0;
}

static struct host *find_host(int port, int *reg)
{
    for (unsigned i = 0; i < sizeof(hosts) / sizeof(hosts[0]); i++)
        if (port >= hosts[i].base && port < hosts[i].base + 16)
        {
            *reg = port - hosts[i].base;
            return &hosts[i];
        }
    return 0;
}

static void block_commit(struct host *h)
{
    h->writing = 0;
    h->target->blocks[h->offset][0] = (unsigned char)h->count;
    memcpy(&h->target->blocks[h->offset][1], h->buffer, h->count);
    ports[h->base + SMB_STATUS] |= ST_DONE | ST_BYTE_DONE;
}

static void smb_start(struct host *h, int command)
{
    int b = h->base;
    int address = ports[b + SMB_ADDRESS];
    int read = address & 1;
    struct slave *s = find_slave(address);
    int offset = ports[b + SMB_COMMAND];
    if (s == 0)
    {
        ports[b + SMB_STATUS] |= ST_DEVERR;
        return;
    }
    h->target = s;
    h->offset = offset;
    switch (command & 0x1C)
    {
    case 0x08: /* byte data */
        if (read)
            ports[b + SMB_DATA0] = s->regs[offset];
        else
            s->regs[offset] = ports[b + SMB_DATA0];
        break;
    case 0x0C: /* word data */
        if (read)
        {
            ports[b + SMB_DATA0] = s->regs[offset];
            ports[b + SMB_DATA1] = s->regs[(offset + 1) & 0xFF];
        }
        else
        {
            s->regs[offset] = ports[b + SMB_DATA0];
            s->regs[(offset + 1) & 0xFF] = ports[b + SMB_DATA1];
        }
        break;
    case 0x14: /* block */
        if (read)
        {
            ports[b + SMB_DATA0] = s->blocks[offset][0];
            h->readPos = 0;
            break;
        }
        h->count = ports[b + SMB_DATA0];
        if (h->count < 1 || h->count > 32)
        {
            ports[b + SMB_STATUS] |= ST_DEVERR;
            return;
        }
        h->buffer[0] = ports[b + SMB_BLOCK];
        h->pos = 1;
        h->writing = 1;
        if (h->pos == h->count)
            block_commit(h);
        else
            ports[b + SMB_STATUS] |= ST_BYTE_DONE;
        return;
    default:
        ports[b + SMB_STATUS] |= ST_DEVERR;
        return;
    }
    ports[b + SMB_STATUS] |= ST_DONE;
}

static void port_write(int port, int data)
{
    int reg;
    struct host *h;
    port &= 0xFFFF;
    data &= 0xFF;
    if (port == EC_DATA)
    {
        fan_write(ports[EC_PAGE], ports[EC_INDEX], data);
        return;
    }
    if (port == HWM_DATA)
    {
        if (ports[HWM_ADDRESS] == HWM_BANK)
            hwm_bank = data;
        else
            fan_write(hwm_bank, ports[HWM_ADDRESS], data);
        return;
    }
    h = find_host(port, &reg);
    if (h == 0)
    {
        ports[port] = (unsigned char)data;
        return;
    }
    if (reg == SMB_STATUS)
    {
        /* status bits are cleared by writing 1 to them; clearing byte-done takes the next block byte */
        ports[port] &= (unsigned char)~data;
        if ((data & ST_BYTE_DONE) && h->writing)
        {
            h->buffer[h->pos++] = ports[h->base + SMB_BLOCK];
            if (h->pos == h->count)
                block_commit(h);
            else
                ports[port] |= ST_BYTE_DONE;
        }
        return;
    }
    ports[port] = (unsigned char)data;
    if (reg == SMB_CONTROL && (data & 0x40))
        smb_start(h, data);
}

static int port_read(int port)
{
    int reg;
    struct host *h;
    port &= 0xFFFF;
    if (port == EC_DATA)
        return fan_read(ports[EC_PAGE], ports[EC_INDEX]);
    if (port == HWM_DATA)
        return ports[HWM_ADDRESS] == HWM_BANK ? hwm_bank : fan_read(hwm_bank, ports[HWM_ADDRESS]);
    h = find_host(port, &reg);
    if (h != 0 && reg == SMB_CONTROL)
        h->readPos = 0; /* reading the control port rewinds the block buffer */
    if (h != 0 && reg == SMB_BLOCK && h->target != 0)
        return h->target->blocks[h->offset][1 + (h->readPos++ & 31)];
    return ports[port];
}

unsigned int IsInpOutDriverOpen(void) { return 1; }
void Out32(int port, int data) { port_write(port, data); }
int Inp32(int port) { return port_read(port); }

void DlPortWritePortUshort(int port, int data)
{
    port_write(port, data & 0xFF);
    port_write(port + 1, (data >> 8) & 0xFF);
}

int DlPortReadPortUshort(int port)
{
    return port_read(port) | (port_read(port + 1) << 8);
}
