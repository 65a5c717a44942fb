/*
 * Stand-in for Windows CE's coredll.dll (kernel, device manager and the RFID reader's stream
 * driver), built by coredll.targets into libcoredll.so so that src/RFIDDriver.cs runs on Mono.
 * It holds only the six functions that RFIDDriver imports. It is not the real driver: the
 * loaded devices come from the environment variable COREDLL_DEVICES, read at each call, where
 * "RFD1=3,RFD2=5,RFD3" means that RFD1's reader answers on COM3, RFD2's on COM5, and RFD3 is
 * loaded with no reader behind it.
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_FOUND 18
#define ERROR_GEN_FAILURE 31
#define ERROR_SHARING_VIOLATION 32
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122

/* IOCTL codes and RFIDDriverMessages values, as src/RFIDDriver.cs and RFIDDriverMessages.cs
 * define them. */
#define IOCTL_ENABLE_RFID_CONNECTION 0x82002807u
#define IOCTL_DISABLE_RFID_CONNECTION 0x8200280Bu
#define IOCTL_GET_COM_PORT_NUMBER 0x8200280Fu
#define RFID_ERR_DRIVER_NOT_ENABLED 7
#define RFID_ERR_READER_CONNECTION 20

#define NAME_LEN 32
#define MAX_HANDLES 16
#define SEARCH_HANDLE ((void *)(intptr_t)0x2000)

/* The start of DEVMGR_DEVICE_INFORMATION; the names after it are left alone. */
struct device_information {
    uint32_t dwSize;
    void *hDevice;
    void *hParentDevice;
};

struct open_handle {
    int used;
    int connected;
    char device[NAME_LEN];
};

/* The last error is kept in errno, where Mono reads it after a call with SetLastError. */
static struct open_handle handles[MAX_HANDLES];
static int open_searches;

/* Copies a UTF-16 name into name, without the colon that ends a stream device's file name. */
static void to_device_name(const uint16_t *wide, char *name)
{
    int i = 0;
    while (wide != NULL && wide[i] != 0 && wide[i] != ':' && i < NAME_LEN - 1) {
        name[i] = wide[i] < 128 ? (char)wide[i] : '?';
        i++;
    }
    name[i] = 0;
}

/* Returns the device's place (1, 2, ...) in COREDLL_DEVICES, or 0 when it is not loaded, and
 * sets *port to its reader's COM port, or 0 when no reader is behind it. */
static int find_device(const char *name, int *port)
{
    const char *entry = getenv("COREDLL_DEVICES");
    size_t length = strlen(name);
    int place = 1;

    while (entry != NULL && *entry != 0) {
        /* The name ends at '=', ',' or the end of the list (strchr also finds the '\0'). */
        if (strncmp(entry, name, length) == 0 && strchr("=,", entry[length]) != NULL) {
            *port = entry[length] == '=' ? atoi(entry + length + 1) : 0;
            return place;
        }
        entry = strchr(entry, ',');
        if (entry != NULL)
            entry++;
        place++;
    }
    return 0;
}

static struct open_handle *find_handle(void *handle)
{
    intptr_t slot = (intptr_t)handle - 1;
    if (slot < 0 || slot >= MAX_HANDLES || !handles[slot].used) {
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    return &handles[slot];
}

void *FindFirstDevice(int searchType, const uint16_t *searchParam, struct device_information *info)
{
    char name[NAME_LEN];
    int port;
    int place;

    (void)searchType; /* RFIDDriver searches by device name only. */
    to_device_name(searchParam, name);
    place = find_device(name, &port);
    if (place == 0) {
        errno = ERROR_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    if (open_searches == MAX_HANDLES) {
        errno = ERROR_TOO_MANY_OPEN_FILES;
        return INVALID_HANDLE_VALUE;
    }
    open_searches++;
    info->hDevice = (void *)(intptr_t)(0x1000 + place);
    return SEARCH_HANDLE;
}

int FindClose(void *search)
{
    if (search != SEARCH_HANDLE || open_searches == 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    open_searches--;
    return 1;
}

void *CreateFile(const uint16_t *fileName, uint32_t desiredAccess, uint32_t shareMode,
                 void *securityAttributes, uint32_t creationDisposition, uint32_t flagsAndAttributes,
                 void *templateFile)
{
    char name[NAME_LEN];
    int port;
    int free_slot = -1;
    int slot;

    (void)desiredAccess; (void)securityAttributes; (void)creationDisposition;
    (void)flagsAndAttributes; (void)templateFile;
    to_device_name(fileName, name);
    if (find_device(name, &port) == 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    for (slot = MAX_HANDLES - 1; slot >= 0; slot--) {
        if (!handles[slot].used)
            free_slot = slot;
        else if (strcmp(handles[slot].device, name) == 0 && shareMode == 0) {
            errno = ERROR_SHARING_VIOLATION;
            return INVALID_HANDLE_VALUE;
        }
    }
    if (free_slot < 0) {
        errno = ERROR_TOO_MANY_OPEN_FILES;
        return INVALID_HANDLE_VALUE;
    }
    handles[free_slot].used = 1;
    handles[free_slot].connected = 0;
    strcpy(handles[free_slot].device, name);
    return (void *)(intptr_t)(free_slot + 1);
}

/* A failure leaves its RFIDDriverMessages code in the output buffer, when it holds one. */
static int driver_failure(int32_t *outBuffer, int32_t outBufferSize, int32_t code)
{
    if (outBuffer != NULL && outBufferSize >= (int32_t)sizeof(int32_t))
        outBuffer[0] = code;
    errno = ERROR_GEN_FAILURE;
    return 0;
}

int DeviceIoControl(void *device, int32_t ioControlCode, int32_t *inBuffer, int32_t inBufferSize,
                    int32_t *outBuffer, int32_t outBufferSize, int32_t *bytesReturned,
                    void *overlapped)
{
    struct open_handle *handle = find_handle(device);
    int port = 0;

    (void)inBuffer; (void)inBufferSize; (void)overlapped;
    if (handle == NULL)
        return 0;
    find_device(handle->device, &port);
    *bytesReturned = 0;
    switch ((uint32_t)ioControlCode) {
    case IOCTL_ENABLE_RFID_CONNECTION:
        if (port <= 0)
            return driver_failure(outBuffer, outBufferSize, RFID_ERR_READER_CONNECTION);
        handle->connected = 1;
        return 1;
    case IOCTL_DISABLE_RFID_CONNECTION:
        handle->connected = 0;
        return 1;
    case IOCTL_GET_COM_PORT_NUMBER:
        if (!handle->connected)
            return driver_failure(outBuffer, outBufferSize, RFID_ERR_DRIVER_NOT_ENABLED);
        if (outBufferSize < (int32_t)sizeof(int32_t)) {
            errno = ERROR_INSUFFICIENT_BUFFER;
            return 0;
        }
        outBuffer[0] = port;
        *bytesReturned = sizeof(int32_t);
        return 1;
    default:
        errno = ERROR_NOT_SUPPORTED;
        return 0;
    }
}

int CloseHandle(void *object)
{
    struct open_handle *handle = find_handle(object);
    if (handle == NULL)
        return 0;
    handle->used = 0;
    return 1;
}

int GetLastError(void)
{
    return errno;
}
