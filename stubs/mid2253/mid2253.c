/* Stand-in for the Sensoray 2253 SDK (mid2253.dll / mid2253_x64.dll): one simulated board, no hardware.
 * The board is attached while $STUB_DEVICES/mid2253 exists; its GPIO input is read from
 * $STUB_DEVICES/mid2253/gpio (0 or 1) on each call, and the OSD text line it is given is written to
 * $STUB_DEVICES/mid2253/osd. Setters keep what they are given and getters return it. 0 is success. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define OK 0
#define NO_DEVICE 1

typedef struct { unsigned long long sec; unsigned int usec; } user_clock;
typedef struct { int osdOn, osdChan, transparent, positionTop, ddmm, year2, fraction; char line[80]; int xoffset, yoffset; } osd_t;
typedef struct { unsigned int dll_version, driver_version, reserved[6]; } version_info;

static int vid_sys = 2, interpolate, output_mode, output_vga, gpio_output;
static int width[2] = {640, 640}, height[2] = {480, 480}, stream_type[2], bitrate[2] = {2000000, 2000000};
static int preview_type[2], record_mode[2], snapshot[2], idr[2], streaming[2];
static int crop[4];
static user_clock clock_value;
static osd_t osd[2];
static char record_file[2][260];

static const char *board_path(const char *name, char *buf, size_t size)
{
    const char *root = getenv("STUB_DEVICES");
    snprintf(buf, size, "%s/mid2253%s%s", root ? root : "", name[0] ? "/" : "", name);
    return buf;
}

static int attached(void)
{
    char path[4096];
    struct stat st;
    return stat(board_path("", path, sizeof path), &st) == 0 && S_ISDIR(st.st_mode);
}

static int stream_ok(int strm) { return attached() && strm >= 0 && strm < 2; }

int S2253_Open(int devid) { return OK; }
int S2253_Close(int devid) { streaming[0] = streaming[1] = 0; return OK; }

int S2253_GetNumDevices(int *count) { *count = attached() ? 1 : 0; return OK; }

int S2253_GetSerialNumber(int *serial, int devid)
{
    if (!attached()) return NO_DEVICE;
    *serial = 2253017;
    return OK;
}

int S2253_GetGpioInput(int *value, int devid)
{
    char path[4096];
    FILE *f;
    if (!attached()) return NO_DEVICE;
    *value = 0;
    if ((f = fopen(board_path("gpio", path, sizeof path), "r")) != NULL) {
        if (fscanf(f, "%d", value) != 1) *value = 0;
        fclose(f);
    }
    return OK;
}

int S2253_GetHVLock(int *lock, int devid) { if (!attached()) return NO_DEVICE; *lock = 1; return OK; }

int S2253_GetVersions(version_info *info, int devid)
{
    memset(info, 0, sizeof *info);
    info->dll_version = 0x01020000;
    info->driver_version = 0x01000000;
    return OK;
}

int S2253_GetParam(int param, int *value, int devid, int strm)
{
    if (!attached()) return NO_DEVICE;
    *value = param == 0 ? 27 : 0;
    return OK;
}

int S2253_SetClock(user_clock *clk, int devid) { clock_value = *clk; return attached() ? OK : NO_DEVICE; }
int S2253_SetVidSys(int system, int devid) { vid_sys = system; return attached() ? OK : NO_DEVICE; }
int S2253_GetVidSys(int *system, int devid) { *system = vid_sys; return attached() ? OK : NO_DEVICE; }
int S2253_SetInterpolateMode(int mode, int devid) { interpolate = mode; return OK; }
int S2253_GetInterpolateMode(int *mode, int devid) { *mode = interpolate; return OK; }
int S2253_SetOutputMode(int mode, int devid) { output_mode = mode; return OK; }
int S2253_SetOutputVGA(int enable, int devid) { output_vga = enable; return OK; }
int S2253_SetGpioOutput(int value, int devid) { gpio_output = value; return OK; }

int S2253_SetInputCrop(int left, int top, int w, int h, int devid)
{
    crop[0] = left; crop[1] = top; crop[2] = w; crop[3] = h;
    return OK;
}

int S2253_SetImageSize(int w, int h, int devid, int strm)
{
    if (!stream_ok(strm)) return NO_DEVICE;
    width[strm] = w; height[strm] = h;
    return OK;
}

int S2253_SetStreamType(int type, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; stream_type[strm] = type; return OK; }
int S2253_GetStreamType(int *type, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; *type = stream_type[strm]; return OK; }
int S2253_SetBitrate(int rate, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; bitrate[strm] = rate; return OK; }
int S2253_GetBitrate(int *rate, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; *rate = bitrate[strm]; return OK; }
int S2253_SetPreviewType(int type, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; preview_type[strm] = type; return OK; }
int S2253_SetRecordMode(int mode, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; record_mode[strm] = mode; return OK; }
int S2253_EnableSnapshot(int enable, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; snapshot[strm] = enable; return OK; }
int S2253_SetIDR(int setting, int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; idr[strm] = setting; return OK; }
int S2253_SetStreamWindow(void *hwnd, int devid, int strm) { return stream_ok(strm) ? OK : NO_DEVICE; }
int S2253_StartPreview(int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; streaming[strm] = 1; return OK; }
int S2253_StopStream(int devid, int strm) { if (!stream_ok(strm)) return NO_DEVICE; streaming[strm] = 0; return OK; }

int S2253_StartRecord(const char *filename, int unicode, int devid, int strm)
{
    if (!stream_ok(strm)) return NO_DEVICE;
    snprintf(record_file[strm], sizeof record_file[strm], "%s", filename);
    streaming[strm] = 1;
    return OK;
}

int S2253_SetOsd(int type, osd_t *value, int devid, int strm)
{
    char path[4096];
    FILE *f;
    if (!stream_ok(strm)) return NO_DEVICE;
    osd[strm] = *value;
    if ((f = fopen(board_path("osd", path, sizeof path), "w")) != NULL) {
        fprintf(f, "%s", value->osdOn ? value->line : "");
        fclose(f);
    }
    return OK;
}
