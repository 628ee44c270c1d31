/* Stand-in for the three raw-input calls of Windows' User32.dll that the experience's
 * KeystrokeParser makes. Registration always succeeds and remembers the window that asked; the
 * input data and device name are those a caller gave through User32Stub_SetInput, as a remote
 * control or keyboard would send them. */
#include <string.h>

#define RID_INPUT 0x10000003
#define RIDI_DEVICENAME 0x20000007
#define RIDI_DEVICEINFO 0x2000000B

static unsigned char input[64];
static int input_size = 0;
static char device_name[256] = "";
static void *target = 0;

/* Each RAWINPUTDEVICE: usage page, usage, flags, then the window to send input to. */
int RegisterRawInputDevices(void *devices, unsigned int count, unsigned int size)
{
    if (devices == 0 || count == 0 || size < 8 + sizeof(void *)) return 0;
    target = *(void **)((char *)devices + 8);
    return 1;
}

void *User32Stub_GetTarget(void)
{
    return target;
}

void User32Stub_SetInput(const unsigned char *data, int size, const char *name)
{
    input_size = size < (int)sizeof(input) ? size : (int)sizeof(input);
    memcpy(input, data, input_size);
    strncpy(device_name, name, sizeof(device_name) - 1);
}

int GetRawInputData(void *handle, int command, void *data, int *size, int header_size)
{
    if (command != RID_INPUT || input_size == 0) return -1;
    int n = input_size < *size ? input_size : *size;
    memcpy(data, input, n);
    return n;
}

/* DEVICENAME: the name as the caller's characters (8-bit here); *size is in characters. */
unsigned int GetRawInputDeviceInfo(void *device, int command, void *data, int *size)
{
    if (command == RIDI_DEVICENAME) {
        int length = (int)strlen(device_name) + 1;
        if (data == 0 || *size < length) { *size = length; return 0; }
        memcpy(data, device_name, length);
        return (unsigned int)length;
    }
    return 0;
}
