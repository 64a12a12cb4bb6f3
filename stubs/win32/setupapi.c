/* Stand-in for setupapi.dll as PCIE_SPEED calls it: the SCSI adapter class lists the storage
 * controllers of the machine description (machine.h), each with its instance id (its
 * Win32_SCSIController DeviceID) and the PCIe link properties 9 to 12 (current generation and
 * width, maximum generation and width); one that the section leaves out is not found, as on a
 * controller that lacks it. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include "machine.h"

/* SP_DEVINFO_DATA as PCIE_SPEED marshals it. */
typedef struct
{
    int32_t cbSize;
    uint8_t ClassGuid[16];
    int32_t DevInst;
    intptr_t Reserved;
} sp_devinfo_data;

/* DevInst n (from 1) is the n-th section with a DeviceID. */
static const char *controller(const machine *m, int32_t dev_inst)
{
    return dev_inst > 0 ? machine_section_with(m, "DeviceID", dev_inst - 1) : NULL;
}

void *SetupDiGetClassDevs(void *class_guid, void *enumerator, void *parent, int32_t flags)
{
    return (void *)1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    return 1;
}

int SetupDiEnumDeviceInfo(void *set, int32_t index, sp_devinfo_data *data)
{
    machine m;
    if (!machine_load(&m) || index < 0 || !controller(&m, index + 1))
        return 0;
    data->DevInst = index + 1;
    return 1;
}

int32_t CM_Get_Device_ID(int32_t dev_inst, char *buffer, int32_t length, int32_t flags)
{
    machine m;
    const char *section;
    machine_load(&m);
    section = controller(&m, dev_inst);
    snprintf(buffer, length, "%s", section ? machine_get(&m, section, "DeviceID") : "");
    return 0;
}

int SetupDiGetDevicePropertyW(void *set, sp_devinfo_data *data, const uint8_t *key, uint64_t *type, uint8_t *buffer, int32_t size, int32_t *required, uint32_t flags)
{
    static const char *properties[] = { "LinkSpeed", "LinkWidth", "MaxLinkSpeed", "MaxLinkWidth" };
    machine m;
    uint32_t pid, value;
    const char *section;
    memcpy(&pid, key + 16, 4);
    if (!machine_load(&m) || !(section = controller(&m, data->DevInst)) || pid < 9 || pid > 12 || size < 4 || !machine_get(&m, section, properties[pid - 9]))
        return 0;
    value = machine_num(&m, section, properties[pid - 9], 0);
    memcpy(buffer, &value, 4);
    *type = 7;
    *required = 4;
    return 1;
}
