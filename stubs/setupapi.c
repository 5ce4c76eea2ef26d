/*
 * Stand-in for Windows' device enumeration: the setupapi.dll and cfgmgr32.dll functions that
 * UsbTokenScanner imports. It is no driver and sees no USB bus: the present devices are the
 * lines of the text file that SETUPAPI_DEVICES names, one hardware ID a line, and none when the
 * variable is unset or the file is missing.
 * Built twice, as libsetupapi.so and libcfgmgr32.so, which Mono finds for the two DLL names.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 256
#define MAX_ID 512
#define SPDRP_HARDWAREID 1
#define REG_MULTI_SZ 7

typedef struct
{
    int cbSize;
    unsigned char ClassGuid[16];
    int DevInst;
    void *Reserved;
} SP_DEVINFO_DATA;

/* CM_Get_Device_ID gets only a device instance, so the devices are kept in one list. */
static char devices[MAX_DEVICES][MAX_ID];
static int device_count;

void *SetupDiGetClassDevs(void *class_guid, const char *enumerator, void *hwnd_parent, int flags)
{
    const char *path = getenv("SETUPAPI_DEVICES");
    FILE *file = path ? fopen(path, "r") : NULL;

    device_count = 0;
    while (file && device_count < MAX_DEVICES && fgets(devices[device_count], MAX_ID, file))
    {
        devices[device_count][strcspn(devices[device_count], "\r\n")] = '\0';
        if (devices[device_count][0] != '\0')
            device_count++;
    }
    if (file)
        fclose(file);

    return devices;
}

int SetupDiEnumDeviceInfo(void *device_info_set, int member_index, SP_DEVINFO_DATA *device_info_data)
{
    if (member_index < 0 || member_index >= device_count)
        return 0;

    device_info_data->DevInst = member_index;
    return 1;
}

/* The hardware ID is written as a REG_MULTI_SZ of one UTF-16LE string: the ID, then two NULs. */
int SetupDiGetDeviceRegistryProperty(void *device_info_set, SP_DEVINFO_DATA *device_info_data,
    int property, unsigned int *property_reg_data_type, unsigned char *property_buffer,
    int property_buffer_size, unsigned int *required_size)
{
    const char *id;
    int length, i;

    if (property != SPDRP_HARDWAREID || device_info_data->DevInst >= device_count)
        return 0;

    id = devices[device_info_data->DevInst];
    length = (int)strlen(id);
    *property_reg_data_type = REG_MULTI_SZ;
    *required_size = (unsigned int)(length + 2) * 2;
    if (property_buffer_size < (int)*required_size)
        return 0;

    memset(property_buffer, 0, *required_size);
    for (i = 0; i < length; i++)
        property_buffer[i * 2] = (unsigned char)id[i];
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *device_info_set)
{
    return 1;
}

/* Writes the device's line as a narrow string; 0 is CR_SUCCESS. */
int CM_Get_Device_ID(int dev_inst, char *buffer, int buffer_len, int flags)
{
    if (dev_inst < 0 || dev_inst >= device_count || buffer_len <= (int)strlen(devices[dev_inst]))
        return 1;

    strcpy(buffer, devices[dev_inst]);
    return 0;
}
