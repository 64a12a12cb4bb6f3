/* Stand-in for the drives behind kernel32's CreateFile / DeviceIoControl / CloseHandle and for
 * GetDiskFreeSpaceEx, preloaded into mono. Each drive of the machine description (machine.h)
 * computes its answers from its state there: IDENTIFY DEVICE, SMART data and thresholds, the
 * security feature set, NVMe identify and health log, its length and SCSI address; an Intel RST
 * controller (\\.\ScsiN:) answers CSMI and Intel NVMe pass-through requests for the drives behind
 * it, and a JMicron bridge the NVMe commands of its two-step exchange. Buffers are
 * read with the layout the program marshals them in (a 64-bit mono: IntPtr fields are 8 bytes). */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/statvfs.h>
#include "machine.h"

#define INVALID_HANDLE ((intptr_t)-1)
#define HANDLE_BASE 0x5A000000
#define MAX_HANDLES 64

#define IOCTL_ATA_PASS_THROUGH 0x4D02C
#define IOCTL_SCSI_PASS_THROUGH 0x4D004
#define IOCTL_SCSI_MINIPORT 0x4D008
#define IOCTL_SCSI_GET_ADDRESS 0x41018
#define IOCTL_DISK_GET_LENGTH_INFO 0x7405C
#define IOCTL_STORAGE_QUERY_PROPERTY 0x2D1400

/* ATA_PASS_THROUGH_EX as Win32API marshals it. */
typedef struct
{
    uint16_t Length, AtaFlags;
    uint8_t PathId, TargetId, Lun, ReservedAsUchar;
    uint32_t DataTransferLength, TimeOutValue, ReservedAsUlong;
    intptr_t DataBufferOffset;
    uint8_t PreviousTaskFile[8], CurrentTaskFile[8];
} ata_pass_through;

/* SCSI_PASS_THROUGH as Win32API marshals it (SenseInfoOffset is an IntPtr there). */
typedef struct
{
    uint16_t Length;
    uint8_t ScsiStatus, PathId, TargetId, Lun, CdbLength, SenseInfoLength, DataIn;
    uint32_t DataTransferLength, TimeOutValue;
    intptr_t DataBufferOffset, SenseInfoOffset;
    uint8_t Cdb[16];
} scsi_pass_through;

/* One ATA command, as the task file or a SAT CDB carries it. */
typedef struct
{
    uint8_t command, features, count, lba_low, lba_mid, lba_high;
} ata_command;

static char handles[MAX_HANDLES][64];
/* The drive whose SECURITY ERASE PREPARE came last; any other command clears it. */
static char prepared[64];

static int section_of(intptr_t handle, char *section)
{
    intptr_t i = handle - HANDLE_BASE;
    if (i < 0 || i >= MAX_HANDLES || !handles[i][0])
        return 0;
    strcpy(section, handles[i]);
    return 1;
}

static int is(const machine *m, const char *section, const char *key, const char *value)
{
    const char *v = machine_get(m, section, key);
    return v && !strcasecmp(v, value);
}

static int has_word(const char *list, const char *word)
{
    size_t n = strlen(word);
    for (const char *p = list ? strcasestr(list, word) : NULL; p; p = strcasestr(p + 1, word))
        if ((p == list || p[-1] == ' ') && (p[n] == 0 || p[n] == ' '))
            return 1;
    return 0;
}

static void put16(uint8_t *b, int word, unsigned value)
{
    b[word * 2] = value & 0xFF;
    b[word * 2 + 1] = (value >> 8) & 0xFF;
}

/* An IDENTIFY string: space-padded, the first character of each word in its high byte. */
static void put_ata_string(uint8_t *b, int word, int words, const char *s)
{
    for (int i = 0; i < words * 2; i++)
    {
        char c = s && i < (int)strlen(s) ? s[i] : ' ';
        b[word * 2 + (i ^ 1)] = (uint8_t)c;
    }
}

static void put_string(uint8_t *b, int length, const char *s)
{
    for (int i = 0; i < length; i++)
        b[i] = s && i < (int)strlen(s) ? (uint8_t)s[i] : ' ';
}

static void put_le(uint8_t *b, int length, unsigned long long value)
{
    for (int i = 0; i < length && i < 8; i++)
        b[i] = (value >> (8 * i)) & 0xFF;
}

static void identify_device(const machine *m, const char *d, uint8_t *b)
{
    static const char *standards[] = { "ATA/ATAPI-4", "ATA/ATAPI-5", "ATA/ATAPI-6", "ATA/ATAPI-7", "ATA8-ACS", "ACS-2", "ACS-3", "ACS-4" };
    const char *features = machine_get(m, d, "Features");
    unsigned long long sectors = machine_num(m, d, "Sectors", 0);
    unsigned gen = machine_num(m, d, "SataGen", 0), major = 0, sata = 0, sata_features = 0, command_set = 0, security = 0;
    memset(b, 0, 512);
    put16(b, 0, 0x0040);
    put_ata_string(b, 10, 10, machine_get(m, d, "Serial"));
    put_ata_string(b, 23, 4, machine_get(m, d, "Firmware"));
    put_ata_string(b, 27, 20, machine_get(m, d, "IdentifyModel"));
    put16(b, 49, 0x0F00);
    put16(b, 53, 0x0007);
    put16(b, 60, (sectors > 0x0FFFFFFF ? 0x0FFFFFFF : sectors) & 0xFFFF);
    put16(b, 61, (sectors > 0x0FFFFFFF ? 0x0FFFFFFF : sectors) >> 16);
    put16(b, 75, 31);
    for (unsigned g = 1; g <= gen && g <= 3; g++)
        sata |= 1u << g;
    if (has_word(features, "NCQ"))
        sata |= 0x100;
    if (has_word(features, "HIPM"))
        sata |= 0x200;
    put16(b, 76, sata);
    if (has_word(features, "DIPM"))
        sata_features |= 0x08;
    if (has_word(features, "DEVSLP"))
        sata_features |= 0x100;
    put16(b, 78, sata_features);
    for (int i = 0; i < 8; i++)
    {
        major |= 0x10u << i;
        if (is(m, d, "Standard", standards[i]))
            break;
        if (i == 7)
            major = 0;
    }
    put16(b, 80, major);
    if (has_word(features, "SMART"))
        command_set |= 0x01;
    if (has_word(features, "SECURITY"))
        command_set |= 0x02;
    if (has_word(features, "WCACHE"))
        command_set |= 0x20;
    if (has_word(features, "LOOKAHEAD"))
        command_set |= 0x40;
    put16(b, 82, command_set);
    put16(b, 83, 0x4000 | (has_word(features, "48BIT") ? 0x400 : 0));
    put16(b, 84, 0x4000);
    put16(b, 85, command_set);
    put16(b, 86, has_word(features, "48BIT") ? 0x400 : 0);
    put16(b, 87, 0x4000);
    for (int i = 0; i < 4; i++)
        put16(b, 100 + i, (sectors >> (16 * i)) & 0xFFFF);
    if (machine_num(m, d, "Security", 0))
    {
        security = 0x21;
        const char *password = machine_get(m, d, "Password");
        if (password && *password)
            security |= 0x02;
        if (machine_num(m, d, "Frozen", 0))
            security |= 0x08;
    }
    put16(b, 128, security);
    put16(b, 169, has_word(features, "TRIM") ? 1 : 0);
    put16(b, 217, 1);
    uint8_t sum = 0xA5;
    for (int i = 0; i < 511; i++)
        sum += i == 510 ? 0 : b[i];
    put16(b, 255, 0xA5 | ((uint8_t)(0 - sum) << 8));
}

/* SMART READ DATA (thresholds: 0) or READ THRESHOLDS (1) from the attribute list, the
 * temperature as attribute C2, and the controller tag in the vendor bytes at offset 400. */
static void smart_data(const machine *m, const char *d, uint8_t *b, int thresholds)
{
    char list[512];
    const char *attributes = machine_get(m, d, "Attributes"), *tag = machine_get(m, d, "Tag");
    int n = 0;
    memset(b, 0, 512);
    b[0] = 0x10;
    snprintf(list, sizeof list, "%s", attributes ? attributes : "");
    for (char *save, *a = strtok_r(list, " ,", &save); a && n < 29; a = strtok_r(NULL, " ,", &save), n++)
    {
        unsigned id = 0, value = 0, worst = 0, threshold = 0;
        unsigned long long raw = 0;
        sscanf(a, "%x:%u:%u:%llu:%u", &id, &value, &worst, &raw, &threshold);
        uint8_t *e = b + 2 + 12 * n;
        e[0] = id;
        if (thresholds)
            e[1] = threshold;
        else
        {
            e[1] = 0x32;
            e[3] = value;
            e[4] = worst;
            put_le(e + 5, 6, raw);
        }
    }
    if (machine_get(m, d, "Temperature"))
    {
        uint8_t *e = b + 2 + 12 * n;
        e[0] = 0xC2;
        if (!thresholds)
        {
            e[1] = 0x22;
            e[3] = e[4] = 100;
            e[5] = machine_num(m, d, "Temperature", 0);
        }
    }
    if (!thresholds && tag)
        memcpy(b + 400, tag, strlen(tag) < 10 ? strlen(tag) : 10);
    uint8_t sum = 0;
    for (int i = 0; i < 511; i++)
        sum += b[i];
    b[511] = 0 - sum;
}

static void password_hex(const uint8_t *data, char *hex)
{
    for (int i = 0; i < 32; i++)
        sprintf(hex + 2 * i, "%02X", data[2 + i]);
}

/* One ATA command on drive d; data is the 512-byte transfer (none for ERASE PREPARE). Returns 0
 * where a drive aborts. */
static int run_ata(const char *d, ata_command c, uint8_t *data)
{
    machine m;
    char hex[65];
    int was_prepared = !strcmp(prepared, d), frozen, ready;
    prepared[0] = 0;
    if (!machine_load(&m) || (!data && c.command != 0xF3))
        return 0;
    frozen = machine_num(&m, d, "Frozen", 0) != 0;
    ready = machine_num(&m, d, "Security", 0) && !frozen;
    switch (c.command)
    {
    case 0xEC:
        identify_device(&m, d, data);
        return 1;
    case 0xB0:
        if (c.lba_mid != 0x4F || c.lba_high != 0xC2 || (c.features != 0xD0 && c.features != 0xD1))
            return 0;
        smart_data(&m, d, data, c.features == 0xD1);
        return 1;
    case 0xF1:
        if (!ready)
            return 0;
        password_hex(data, hex);
        return machine_set(d, "Password", hex);
    case 0xF3:
        if (!ready)
            return 0;
        strcpy(prepared, d);
        return 1;
    case 0xF4:
        password_hex(data, hex);
        if (!ready || !was_prepared || !is(&m, d, "Password", hex))
            return 0;
        /* The erase empties the drive, then leaves the security feature set disabled. */
        return machine_set(d, "Partitions", "") && machine_set(d, "Password", "");
    }
    return 0;
}

/* NVMe Identify Controller (4096 bytes). */
static void nvme_identify(const machine *m, const char *d, uint8_t *b)
{
    unsigned major = 0, minor = 0, tertiary = 0;
    const char *version = machine_get(m, d, "Version");
    memset(b, 0, 4096);
    put_le(b, 2, 0x1E4B);
    put_le(b + 2, 2, 0x1E4B);
    put_string(b + 4, 20, machine_get(m, d, "Serial"));
    put_string(b + 24, 40, machine_get(m, d, "IdentifyModel"));
    put_string(b + 64, 8, machine_get(m, d, "Firmware"));
    b[77] = 5;
    if (version)
        sscanf(version, "%u.%u.%u", &major, &minor, &tertiary);
    put_le(b + 80, 4, (major << 16) | (minor << 8) | tertiary);
    put_le(b + 266, 2, 273 + 75);
    put_le(b + 268, 2, 273 + 85);
    put_le(b + 280, 8, machine_num(m, d, "Sectors", 0) * 512);
    b[512] = 0x66;
    b[513] = 0x44;
    put_le(b + 516, 4, 1);
}

/* NVMe SMART / Health Information log (512 bytes). */
static void nvme_health(const machine *m, const char *d, uint8_t *b)
{
    static const struct { int offset; const char *key; } counters[] = {
        { 32, "DataUnitsRead" }, { 48, "DataUnitsWritten" }, { 112, "PowerCycles" }, { 128, "PowerOnHours" },
        { 144, "UnsafeShutdowns" }, { 160, "MediaErrors" }, { 176, "ErrorLogEntries" } };
    memset(b, 0, 512);
    put_le(b + 1, 2, machine_num(m, d, "Temperature", 0) + 273);
    b[3] = machine_num(m, d, "AvailableSpare", 100);
    b[4] = machine_num(m, d, "SpareThreshold", 10);
    b[5] = machine_num(m, d, "PercentageUsed", 0);
    for (size_t i = 0; i < sizeof counters / sizeof counters[0]; i++)
        put_le(b + counters[i].offset, 8, machine_num(m, d, counters[i].key, 0));
}

/* A SAT ATA PASS-THROUGH CDB: 0x85 (16 bytes) or 0xA1 (12 bytes). */
static int sat_command(const uint8_t *cdb, ata_command *c)
{
    if (cdb[0] == 0x85)
    {
        c->features = cdb[4];
        c->count = cdb[6];
        c->lba_low = cdb[8];
        c->lba_mid = cdb[10];
        c->lba_high = cdb[12];
        c->command = cdb[14];
        return 1;
    }
    if (cdb[0] == 0xA1 && (cdb[1] & 0x1E) != 0)
    {
        c->features = cdb[3];
        c->count = cdb[4];
        c->lba_low = cdb[5];
        c->lba_mid = cdb[6];
        c->lba_high = cdb[7];
        c->command = cdb[9];
        return 1;
    }
    return 0;
}

static uint8_t *at(uint8_t *buffer, unsigned size, intptr_t offset, unsigned length)
{
    return offset >= 0 && (unsigned long)offset + length <= size ? buffer + offset : NULL;
}

static uint32_t le32(const uint8_t *b)
{
    return b[0] | b[1] << 8 | b[2] << 16 | (uint32_t)b[3] << 24;
}

/* The index-th word of a space-separated list, or 0 past the last. */
static int nth(const char *list, int index, char *word, size_t size)
{
    char copy[512];
    snprintf(copy, sizeof copy, "%s", list ? list : "");
    for (char *save, *w = strtok_r(copy, " ,", &save); w; w = strtok_r(NULL, " ,", &save))
        if (index-- == 0)
        {
            snprintf(word, size, "%s", w);
            return 1;
        }
    return 0;
}

static void sas_address(const machine *m, const char *member, uint8_t *b)
{
    unsigned long long address = strtoull(machine_get(m, member, "SASAddress") ? machine_get(m, member, "SASAddress") : "0", NULL, 16);
    for (int i = 0; i < 8; i++)
        b[i] = (address >> (8 * (7 - i))) & 0xFF;
}

/* The NVMe admin command (opcode, CDW10) of an Intel or JMicron pass-through, into data. */
static int nvme_admin(const machine *m, const char *d, unsigned opcode, uint32_t cdw10, uint8_t *data, unsigned length)
{
    uint8_t page[4096];
    if (opcode == 0x06 && (cdw10 & 0xFF) == 1)
        nvme_identify(m, d, page);
    else if (opcode == 0x06 && (cdw10 & 0xFF) == 0)
    {
        memset(page, 0, sizeof page);
        put_le(page, 8, machine_num(m, d, "Sectors", 0));
        put_le(page + 8, 8, machine_num(m, d, "Sectors", 0));
    }
    else if (opcode == 0x02 && (cdw10 & 0xFF) == 2)
        nvme_health(m, d, page);
    else
        return 0;
    memcpy(data, page, length < sizeof page ? length : sizeof page);
    return 1;
}

/* The NVMe command a JMicron bridge took in its request block (0xA1, 0x80), for the 0x82 read. */
static char jmicron_drive[64];
static unsigned jmicron_opcode;
static uint32_t jmicron_cdw10;

static int jmicron_control(const machine *m, const char *d, scsi_pass_through *spt, uint8_t *data, unsigned length)
{
    if (spt->Cdb[0] != 0xA1 || !data)
        return 0;
    if (spt->Cdb[1] == 0x80 && !memcmp(data, "NVME", 4))
    {
        snprintf(jmicron_drive, sizeof jmicron_drive, "%s", d);
        jmicron_opcode = data[8];
        jmicron_cdw10 = le32(data + 0x30);
        return 1;
    }
    if (spt->Cdb[1] == 0x82 && !strcmp(jmicron_drive, d))
    {
        jmicron_drive[0] = 0;
        return nvme_admin(m, d, jmicron_opcode, jmicron_cdw10, data, length);
    }
    return 0;
}

/* CSMI and Intel NVMe requests (IOCTL_SCSI_MINIPORT) on an Intel RST controller c: its RAID sets
 * (RaidSetN), its PHYs with the drives attached (Phys), and its NVMe drives by path id. */
static int miniport_control(const machine *m, const char *c, uint8_t *b, unsigned size)
{
    char member[64], key[32];
    uint32_t control = size >= 28 ? le32(b + 16) : 0;
    int i;
    if (size >= 204 && !memcmp(b + 4, "CSMIALL ", 8) && control == 1)
        return 1;
    if (size >= 128 && !memcmp(b + 4, "CSMIARY ", 8) && control == 10)
    {
        for (i = 0; snprintf(key, sizeof key, "RaidSet%d", i) && machine_get(m, c, key); i++)
            ;
        put_le(b + 28, 4, i);
        put_le(b + 32, 4, machine_num(m, c, "RaidMaxDrives", 0));
        return 1;
    }
    if (size >= 64 && !memcmp(b + 4, "CSMIARY ", 8) && control == 11)
    {
        snprintf(key, sizeof key, "RaidSet%u", le32(b + 28));
        if (!machine_get(m, c, key))
            return 0;
        for (i = 0; nth(machine_get(m, c, key), i, member, sizeof member) && 64 + 136 * (i + 1) <= (int)size; i++)
        {
            uint8_t *drive = b + 64 + 136 * i;
            put_string(drive, 40, machine_get(m, member, "IdentifyModel"));
            sas_address(m, member, drive + 88);
        }
        return 1;
    }
    if (size >= 32 && !memcmp(b + 4, "CSMISAS ", 8) && control == 20)
    {
        for (i = 0; i < 32 && nth(machine_get(m, c, "Phys"), i, member, sizeof member) && 32 + 64 * (i + 1) <= (int)size; i++)
        {
            uint8_t *phy = b + 32 + 64 * i;
            phy[28] = phy[56] = i;
            sas_address(m, member, phy + 48);
        }
        b[28] = i;
        return 1;
    }
    if (size >= 676 && !memcmp(b + 4, "CSMISAS ", 8) && control == 25)
    {
        uint8_t address[8], *fis = b + 44;
        ata_command command = { fis[2], fis[3], fis[12], fis[4], fis[5], fis[6] };
        for (i = 0; nth(machine_get(m, c, "Phys"), i, member, sizeof member); i++)
        {
            sas_address(m, member, address);
            if (b[28] == i && !memcmp(address, b + 32, 8) && run_ata(member, command, b + 164))
                return 1;
        }
        return 0;
    }
    if (size >= 4260 && !memcmp(b + 4, "IntelNvm", 8) && control == 0xF0002808)
    {
        for (i = 0; i < m->count; i++)
        {
            const char *d = m->entries[i].section;
            if (!strcasecmp(m->entries[i].key, "Bus") && !strcasecmp(m->entries[i].value, "RSTNVME") && is(m, d, "Controller", c)
                && machine_num(m, d, "PathId", 0) == b[29])
                return nvme_admin(m, d, le32(b + 32) & 0xFF, le32(b + 72), b + 164, 4096);
        }
    }
    return 0;
}

/* The control code on drive d, on a system buffer that holds the input, as METHOD_BUFFERED. */
static int drive_control(const char *d, uint32_t code, uint8_t *b, unsigned size)
{
    machine m;
    if (!machine_load(&m))
        return 0;
    if (!machine_get(&m, d, "Bus"))
        return code == IOCTL_SCSI_MINIPORT && miniport_control(&m, d, b, size);
    if (code == IOCTL_DISK_GET_LENGTH_INFO && size >= 8)
    {
        put_le(b, 8, machine_num(&m, d, "Sectors", 0) * 512);
        return 1;
    }
    if (code == IOCTL_SCSI_GET_ADDRESS && size >= 8)
    {
        b[4] = machine_num(&m, d, "SCSIPort", 0);
        b[5] = machine_num(&m, d, "PathId", 0);
        return 1;
    }
    if (code == IOCTL_ATA_PASS_THROUGH && is(&m, d, "Bus", "ATA") && size >= sizeof(ata_pass_through))
    {
        ata_pass_through *apt = (ata_pass_through *)b;
        ata_command c = { apt->CurrentTaskFile[6], apt->CurrentTaskFile[0], apt->CurrentTaskFile[1],
                          apt->CurrentTaskFile[2], apt->CurrentTaskFile[3], apt->CurrentTaskFile[4] };
        return run_ata(d, c, at(b, size, apt->DataBufferOffset, 512));
    }
    if (code == IOCTL_SCSI_PASS_THROUGH && size >= sizeof(scsi_pass_through))
    {
        scsi_pass_through *spt = (scsi_pass_through *)b;
        ata_command c;
        if (is(&m, d, "Bus", "SAT") && sat_command(spt->Cdb, &c))
            return run_ata(d, c, at(b, size, spt->DataBufferOffset, 512));
        if (is(&m, d, "Bus", "JMICRON"))
            return jmicron_control(&m, d, spt, at(b, size, spt->DataBufferOffset, spt->DataTransferLength), spt->DataTransferLength);
        return 0;
    }
    if (code == IOCTL_STORAGE_QUERY_PROPERTY && is(&m, d, "Bus", "NVME") && size >= 48)
    {
        uint32_t type, value, offset;
        memcpy(&type, b + 12, 4);
        memcpy(&value, b + 16, 4);
        memcpy(&offset, b + 24, 4);
        uint8_t *data = at(b, size, 8 + (intptr_t)offset, type == 1 ? 4096 : 512);
        if (data && type == 1 && value == 1)
            nvme_identify(&m, d, data);
        else if (data && type == 2 && value == 2)
            nvme_health(&m, d, data);
        else
            return 0;
        return 1;
    }
    return 0;
}

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
    machine m;
    char section[64];
    if (!name || strncmp(name, "\\\\.\\", 4) || !machine_load(&m))
        return INVALID_HANDLE;
    snprintf(section, sizeof section, "%s", name + 4);
    if (!strncasecmp(section, "Scsi", 4))
    {
        const char *controller = NULL;
        for (int i = 0; (controller = machine_section_with(&m, "ScsiPort", i)); i++)
            if (machine_num(&m, controller, "ScsiPort", 0) == strtoull(section + 4, NULL, 10) && section[strlen(section) - 1] == ':')
                break;
        if (!controller)
            return INVALID_HANDLE;
        snprintf(section, sizeof section, "%s", controller);
    }
    else if (strncasecmp(section, "PHYSICALDRIVE", 13) || !machine_get(&m, section, "Bus"))
        return INVALID_HANDLE;
    for (int i = 0; i < MAX_HANDLES; i++)
        if (!handles[i][0])
        {
            strcpy(handles[i], section);
            return HANDLE_BASE + i;
        }
    return INVALID_HANDLE;
}

int CloseHandle(intptr_t handle)
{
    char section[64];
    if (!section_of(handle, section))
        return 0;
    handles[handle - HANDLE_BASE][0] = 0;
    return 1;
}

int DeviceIoControl(intptr_t handle, uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size, uint32_t *returned, void *overlapped)
{
    char section[64];
    unsigned size = in_size > out_size ? in_size : out_size;
    int ok = 0;
    if (!section_of(handle, section))
        return 0;
    uint8_t *system_buffer = calloc(1, size + 1);
    if (in && in_size)
        memcpy(system_buffer, in, in_size);
    ok = drive_control(section, code, system_buffer, size);
    if (ok && out)
    {
        memcpy(out, system_buffer, out_size);
        /* Mono marshals the two ref buffers as separate copies and copies both back into the one
         * struct, so the input copy carries the answer too, whichever is copied back last. */
        if (in && in != out)
            memcpy(in, system_buffer, out_size);
    }
    if (returned)
        *returned = ok ? out_size : 0;
    free(system_buffer);
    return ok;
}

/* Free space of a logical disk: statvfs of the host folder the description maps it to. */
int GetDiskFreeSpaceEx(const char *root, uint64_t *free_to_caller, uint64_t *total, uint64_t *total_free)
{
    machine m;
    char name[8];
    struct statvfs st;
    const char *folder = NULL;
    if (!root || !machine_load(&m))
        return 0;
    snprintf(name, sizeof name, "%.2s", root);
    for (int i = 0; i < m.count && !folder; i++)
        if (!strcasecmp(m.entries[i].key, name) && !strncasecmp(m.entries[i].section, "PHYSICALDRIVE", 13))
            folder = m.entries[i].value;
    if (!folder || statvfs(folder, &st))
        return 0;
    *free_to_caller = (uint64_t)st.f_bavail * st.f_frsize;
    *total = (uint64_t)st.f_blocks * st.f_frsize;
    *total_free = (uint64_t)st.f_bfree * st.f_frsize;
    return 1;
}
