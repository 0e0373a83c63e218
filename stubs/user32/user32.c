/*
 * Stand-in for the display part of Windows' user32.dll, which this machine lacks: built into
 * libuser32.so beside AutoRotateScreen.exe, where DllImport("user32.dll") finds it.
 * EnumDisplaySettings and ChangeDisplaySettings work on a DEVMODEA (156 bytes). The current
 * mode, "<width> <height> <orientation>", lives in the text file named by USER32_DISPLAY_FILE
 * (absent: 1280 800 0). Orientations 0 and 2 need a landscape size, 1 and 3 a portrait one.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ENUM_CURRENT_SETTINGS (-1)
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADMODE (-2)
#define DM_DISPLAYORIENTATION 0x00000080
#define DM_PELSWIDTH 0x00080000
#define DM_PELSHEIGHT 0x00100000

/* DEVMODEA offsets */
#define DM_FIELDS 40
#define DM_DISPLAYORIENTATION_AT 52
#define DM_PELSWIDTH_AT 108
#define DM_PELSHEIGHT_AT 112

struct mode { uint32_t width, height, orientation; };

/* The mode when no state file names one */
static struct mode current = { 1280, 800, 0 };

static uint32_t get32(const unsigned char *devmode, int offset)
{
    uint32_t value;
    memcpy(&value, devmode + offset, sizeof value);
    return value;
}

static void put32(unsigned char *devmode, int offset, uint32_t value)
{
    memcpy(devmode + offset, &value, sizeof value);
}

static struct mode read_mode(void)
{
    struct mode m = current;
    const char *path = getenv("USER32_DISPLAY_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    if (file) {
        if (fscanf(file, "%u %u %u", &m.width, &m.height, &m.orientation) != 3)
            m = current;
        fclose(file);
    }
    return m;
}

static void write_mode(struct mode m)
{
    const char *path = getenv("USER32_DISPLAY_FILE");
    FILE *file = path ? fopen(path, "w") : NULL;
    current = m;
    if (file) {
        fprintf(file, "%u %u %u\n", m.width, m.height, m.orientation);
        fclose(file);
    }
}

int EnumDisplaySettings(const char *device_name, int mode_num, unsigned char *devmode)
{
    struct mode m;
    (void)device_name;
    if (mode_num != ENUM_CURRENT_SETTINGS)
        return 0;
    m = read_mode();
    put32(devmode, DM_FIELDS, DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYORIENTATION);
    put32(devmode, DM_DISPLAYORIENTATION_AT, m.orientation);
    put32(devmode, DM_PELSWIDTH_AT, m.width);
    put32(devmode, DM_PELSHEIGHT_AT, m.height);
    return 1;
}

int ChangeDisplaySettings(const unsigned char *devmode, int flags)
{
    struct mode m = read_mode();
    uint32_t fields = get32(devmode, DM_FIELDS);
    int landscape;
    (void)flags;
    if (fields & DM_PELSWIDTH)
        m.width = get32(devmode, DM_PELSWIDTH_AT);
    if (fields & DM_PELSHEIGHT)
        m.height = get32(devmode, DM_PELSHEIGHT_AT);
    if (fields & DM_DISPLAYORIENTATION)
        m.orientation = get32(devmode, DM_DISPLAYORIENTATION_AT);
    landscape = m.orientation == 0 || m.orientation == 2;
    if (m.orientation > 3 || (landscape ? m.width < m.height : m.width > m.height))
        return DISP_CHANGE_BADMODE;
    write_mode(m);
    return DISP_CHANGE_SUCCESSFUL;
}
