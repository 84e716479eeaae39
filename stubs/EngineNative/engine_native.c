/*
 * Stand-in for the native engine Belsarel.VI.Core.Engine.Native (LibTorch/OpenVINO/CUDA): a plain
 * stand-in. It exports the functions that 012's DllImports name and computes its outputs from the
 * input pixels, with no model: class scores from the mean brightness of each image, score maps
 * from the grey levels. Built by gcc from EngineNative.targets into libBelsarel.VI.Core.Engine.Native.so.
 *
 * Pixel buffers hold n images of width x height x channels elements, elemSize bytes each
 * (1 = 8-bit, 2 = 16-bit, 4 = float), one image after another.
 */
#include <math.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef void (*LogCallback)(int severity, const char *message);

enum { LOG_DEBUG = 0, LOG_INFORMATION = 1, LOG_WARNING = 2, LOG_ERROR = 3 };

static LogCallback g_logger;

static void log_message(int severity, const char *format, ...)
{
    char buffer[512];
    va_list args;
    if (g_logger == NULL)
        return;
    va_start(args, format);
    vsnprintf(buffer, sizeof(buffer), format, args);
    va_end(args);
    g_logger(severity, buffer);
}

EXPORT void Logger_SetLogger(LogCallback logger)
{
    g_logger = logger;
    log_message(LOG_DEBUG, "native logger set");
}

/* ---- CUDA and device queries: this stand-in has no GPU, it reports what the machine shows. ---- */

static int nvidia_driver_present(void)
{
    FILE *f = fopen("/proc/driver/nvidia/version", "r");
    if (f == NULL)
        return 0;
    fclose(f);
    return 1;
}

/* Values follow CudaStatus: 0 NotInstalled, 1 Available, 2 DriverIncompatible. */
EXPORT int CudaUtils_GetCudaStatus(int *errorNo)
{
    if (errorNo != NULL)
        *errorNo = -1;
    return nvidia_driver_present() ? 1 : 0;
}

/* Without an NVIDIA driver there is nothing to be incompatible with. */
EXPORT uint8_t CudaUtils_CheckDriverCompatibility(void)
{
    return 1;
}

static const char *const g_openvino_devices[] = { "CPU" };

EXPORT int OpenVinoImagePredictor_GetAvailableDeviceNum(void)
{
    return (int)(sizeof(g_openvino_devices) / sizeof(g_openvino_devices[0]));
}

EXPORT void OpenVinoImagePredictor_GetAvailableDeviceName(int index, char *name, int capacity)
{
    if (name == NULL || capacity <= 0)
        return;
    name[0] = '\0';
    if (index < 0 || index >= OpenVinoImagePredictor_GetAvailableDeviceNum())
        return;
    snprintf(name, (size_t)capacity, "%s", g_openvino_devices[index]);
}

/* ---- Networks ---- */

typedef struct
{
    int classNum;
    int halfPrecision;
    char device[64];
} Network;

static Network *load_network(const char *kind, const char *path, int half, int classNum, const char *device)
{
    FILE *f;
    Network *net;
    if (path == NULL || classNum <= 0)
    {
        log_message(LOG_ERROR, "%s: invalid arguments", kind);
        return NULL;
    }
    /* The model file must exist, as the real engine reads it; its content is not used. */
    f = fopen(path, "rb");
    if (f == NULL)
    {
        log_message(LOG_ERROR, "%s: model file not found: %s", kind, path);
        return NULL;
    }
    fclose(f);
    net = (Network *)calloc(1, sizeof(Network));
    if (net == NULL)
        return NULL;
    net->classNum = classNum;
    net->halfPrecision = half;
    snprintf(net->device, sizeof(net->device), "%s", device != NULL ? device : "");
    log_message(LOG_INFORMATION, "%s: loaded %s (%d classes, device '%s')", kind, path, classNum, net->device);
    return net;
}

EXPORT void *LibTorchImageClassifier_Load(const char *path, int half, int classNum, const char *device)
{
    return load_network("LibTorchImageClassifier_Load", path, half, classNum, device);
}

EXPORT void *LibTorchImageSegmenter_Load(const char *path, int half, int classNum, const char *device)
{
    return load_network("LibTorchImageSegmenter_Load", path, half, classNum, device);
}

EXPORT void *OpenVinoImageClassifier_Load(const char *path, int classNum, const char *device)
{
    return load_network("OpenVinoImageClassifier_Load", path, 0, classNum, device);
}

EXPORT void *OpenVinoImageSegmenter_Load(const char *path, int classNum, const char *device)
{
    return load_network("OpenVinoImageSegmenter_Load", path, 0, classNum, device);
}

EXPORT void ImageClassifier_Release(void *net)
{
    free(net);
}

EXPORT void ImageSegmenter_Release(void *net)
{
    free(net);
}

/* ---- Pixels ---- */

/* Reads one element and scales it to 0..1. */
static double element_value(const uint8_t *p, int elemSize)
{
    switch (elemSize)
    {
    case 2: { uint16_t v; memcpy(&v, p, 2); return v / 65535.0; }
    case 4: { float v; memcpy(&v, p, 4); return v > 1.0f ? v / 255.0 : v; }
    default: return p[0] / 255.0;
    }
}

static void write_element(uint8_t *p, int elemSize, double value)
{
    if (value < 0.0) value = 0.0;
    if (value > 1.0) value = 1.0;
    switch (elemSize)
    {
    case 2: { uint16_t v = (uint16_t)(value * 65535.0 + 0.5); memcpy(p, &v, 2); break; }
    case 4: { float v = (float)value; memcpy(p, &v, 4); break; }
    default: p[0] = (uint8_t)(value * 255.0 + 0.5); break;
    }
}

/* Grey level 0..1 of one pixel: the mean of its channels. */
static double pixel_grey(const uint8_t *pixel, int channels, int elemSize)
{
    double sum = 0.0;
    int c;
    for (c = 0; c < channels; ++c)
        sum += element_value(pixel + (size_t)c * elemSize, elemSize);
    return sum / channels;
}

/* ---- Classification ---- */

typedef struct
{
    int batch;
    int classNum;
    float *scores;
} ClassificationOutput;

/*
 * Class j stands for the brightness level j / (classNum - 1); an image scores highest for the
 * class nearest its mean brightness (softmax over the negative squared distances).
 */
EXPORT void *ImageClassifier_Predict(void *netPtr, const uint8_t *buffer, int width, int height, int elemSize, int channels, int n)
{
    Network *net = (Network *)netPtr;
    ClassificationOutput *out;
    size_t pixels = (size_t)width * height;
    size_t imageBytes = pixels * channels * elemSize;
    int i, j;
    if (net == NULL || buffer == NULL || n <= 0 || width <= 0 || height <= 0 || channels <= 0 || elemSize <= 0)
    {
        log_message(LOG_ERROR, "ImageClassifier_Predict: invalid arguments");
        return NULL;
    }
    out = (ClassificationOutput *)calloc(1, sizeof(ClassificationOutput));
    out->batch = n;
    out->classNum = net->classNum;
    out->scores = (float *)calloc((size_t)n * net->classNum, sizeof(float));
    for (i = 0; i < n; ++i)
    {
        const uint8_t *image = buffer + (size_t)i * imageBytes;
        double mean = 0.0, total = 0.0;
        size_t p;
        for (p = 0; p < pixels; ++p)
            mean += pixel_grey(image + p * channels * elemSize, channels, elemSize);
        mean /= (double)pixels;
        for (j = 0; j < net->classNum; ++j)
        {
            double level = net->classNum > 1 ? (double)j / (net->classNum - 1) : mean;
            double d = mean - level;
            double e = exp(-d * d * 16.0);
            out->scores[(size_t)i * net->classNum + j] = (float)e;
            total += e;
        }
        for (j = 0; j < net->classNum; ++j)
            out->scores[(size_t)i * net->classNum + j] = (float)(out->scores[(size_t)i * net->classNum + j] / total);
    }
    log_message(LOG_DEBUG, "ImageClassifier_Predict: %d image(s) %dx%d", n, width, height);
    return out;
}

EXPORT float ImageClassificationOutput_Score(void *outputPtr, int batchIndex, int classIndex)
{
    ClassificationOutput *out = (ClassificationOutput *)outputPtr;
    if (out == NULL || batchIndex < 0 || batchIndex >= out->batch || classIndex < 0 || classIndex >= out->classNum)
        return 0.0f;
    return out->scores[(size_t)batchIndex * out->classNum + classIndex];
}

EXPORT void ImageClassificationOutput_Release(void *outputPtr)
{
    ClassificationOutput *out = (ClassificationOutput *)outputPtr;
    if (out == NULL)
        return;
    free(out->scores);
    free(out);
}

/* ---- Segmentation ---- */

typedef struct
{
    int batch;
    int classNum;
    size_t mapBytes;
    uint8_t *maps;
} SegmentationOutput;

/*
 * One single-channel map per image and class, of the input size and element size. Class 0 scores
 * the grey level itself, every other class its inverse.
 */
EXPORT void *ImageSegmenter_Predict(void *netPtr, const uint8_t *buffer, int width, int height, int channels, int elemSize1, int n)
{
    Network *net = (Network *)netPtr;
    SegmentationOutput *out;
    size_t pixels = (size_t)width * height;
    size_t imageBytes = pixels * channels * elemSize1;
    int i, j;
    if (net == NULL || buffer == NULL || n <= 0 || width <= 0 || height <= 0 || channels <= 0 || elemSize1 <= 0)
    {
        log_message(LOG_ERROR, "ImageSegmenter_Predict: invalid arguments");
        return NULL;
    }
    out = (SegmentationOutput *)calloc(1, sizeof(SegmentationOutput));
    out->batch = n;
    out->classNum = net->classNum;
    out->mapBytes = pixels * elemSize1;
    out->maps = (uint8_t *)malloc(out->mapBytes * n * net->classNum);
    for (i = 0; i < n; ++i)
    {
        const uint8_t *image = buffer + (size_t)i * imageBytes;
        for (j = 0; j < net->classNum; ++j)
        {
            uint8_t *map = out->maps + ((size_t)i * net->classNum + j) * out->mapBytes;
            size_t p;
            for (p = 0; p < pixels; ++p)
            {
                double grey = pixel_grey(image + p * channels * elemSize1, channels, elemSize1);
                write_element(map + p * elemSize1, elemSize1, j == 0 ? grey : 1.0 - grey);
            }
        }
    }
    log_message(LOG_DEBUG, "ImageSegmenter_Predict: %d image(s) %dx%d", n, width, height);
    return out;
}

EXPORT void *ImageSegmentationOutput_ScoreMap(void *outputPtr, int batchIndex, int classIndex)
{
    SegmentationOutput *out = (SegmentationOutput *)outputPtr;
    if (out == NULL || batchIndex < 0 || batchIndex >= out->batch || classIndex < 0 || classIndex >= out->classNum)
        return NULL;
    return out->maps + ((size_t)batchIndex * out->classNum + classIndex) * out->mapBytes;
}

EXPORT void ImageSegmentationOutput_Release(void *outputPtr)
{
    SegmentationOutput *out = (SegmentationOutput *)outputPtr;
    if (out == NULL)
        return;
    free(out->maps);
    free(out);
}
