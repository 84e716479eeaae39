/* Stand-in for Belsarel.VI.Core.Imaging.Basler.Native, the C wrapper over the Basler Pylon SDK:
   a plain stand-in that enumerates one camera and hands out frames made from its settings
   (Width, Height and PixelFormat lines of the .pfs content; a pattern that moves every frame). */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*LogCallback)(int severity, const char *message);

static LogCallback logger;
static const char *camera_name = "Basler acA640-stand-in (40000001)";

typedef struct { int initialized; } DeviceManager;
typedef struct { unsigned width, height; bool color; unsigned frame; } Device;
typedef struct { unsigned width, height; bool color; unsigned char *buffer; } GrabbedImage;

static void log_info(const char *message) { if (logger) logger(1, message); }

void Logger_SetLogger(LogCallback callback) { logger = callback; }

void *DeviceManager_Create(void) { return calloc(1, sizeof(DeviceManager)); }
void DeviceManager_Release(void *manager) { free(manager); }
void DeviceManager_Initialize(void *manager) { ((DeviceManager *)manager)->initialized = 1; }
int DeviceManager_GetDeviceNum(void *manager) { return ((DeviceManager *)manager)->initialized ? 1 : 0; }
int DeviceManager_GetDeviceNameBufferLength(void *manager, int index) { return (int)strlen(camera_name) + 1; }
void DeviceManager_GetDeviceName(void *manager, int index, char *buffer) { strcpy(buffer, camera_name); }

/* Reads "Name<tab or space>Value" lines of a feature stream file. */
void *DeviceManager_CreateDevice(void *manager, int index, int timeout, const char *pfs)
{
    if (index != 0 || !((DeviceManager *)manager)->initialized) return NULL;
    Device *device = calloc(1, sizeof(Device));
    device->width = 640; device->height = 480;
    char name[128], value[128];
    for (const char *line = pfs; line && *line; line = strchr(line, '\n') ? strchr(line, '\n') + 1 : NULL) {
        if (sscanf(line, "%127s %127s", name, value) != 2) continue;
        if (!strcmp(name, "Width")) device->width = (unsigned)atoi(value);
        else if (!strcmp(name, "Height")) device->height = (unsigned)atoi(value);
        else if (!strcmp(name, "PixelFormat")) device->color = strncmp(value, "Mono", 4) != 0;
    }
    char message[256];
    snprintf(message, sizeof message, "Camera opened: %ux%u %s", device->width, device->height, device->color ? "color" : "mono");
    log_info(message);
    return device;
}

void DeviceManager_ReleaseDevice(void *device) { free(device); }

void *Device_Grab(void *handle)
{
    Device *device = handle;
    GrabbedImage *image = calloc(1, sizeof(GrabbedImage));
    unsigned channels = device->color ? 3 : 1;
    image->width = device->width; image->height = device->height; image->color = device->color;
    image->buffer = malloc((size_t)device->width * device->height * channels);
    unsigned f = device->frame++;
    for (unsigned y = 0; y < device->height; y++)
        for (unsigned x = 0; x < device->width; x++)
            for (unsigned c = 0; c < channels; c++)
                image->buffer[((size_t)y * device->width + x) * channels + c] = (unsigned char)(x + y + 8 * f + 85 * c);
    return image;
}

void Device_ReleaseGrabbedImage(void *handle)
{
    GrabbedImage *image = handle;
    free(image->buffer);
    free(image);
}

bool GrabbedImage_GetIsColor(void *image) { return ((GrabbedImage *)image)->color; }
unsigned GrabbedImage_GetHeight(void *image) { return ((GrabbedImage *)image)->height; }
unsigned GrabbedImage_GetWidth(void *image) { return ((GrabbedImage *)image)->width; }
uint64_t GrabbedImage_GetBufferSize(void *image)
{
    GrabbedImage *g = image;
    return (uint64_t)g->width * g->height * (g->color ? 3 : 1);
}
void *GrabbedImage_GetBuffer(void *image) { return ((GrabbedImage *)image)->buffer; }
