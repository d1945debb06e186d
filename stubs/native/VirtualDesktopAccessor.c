/* Stand-in for VirtualDesktopAccessor.dll over a table kept in memory. The desktops are those that
   the environment variable VIRTUAL_DESKTOPS lists (GUIDs separated by commas, the first being the
   current one); without it there is one desktop with a generated id. A window that the table does
   not hold yet is on the current desktop. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define E_INVALIDARG ((int32_t)0x80070057)
#define E_NOTFOUND ((int32_t)0x80070490)
#define MAX_DESKTOPS 32
#define MAX_WINDOWS 1024

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

static GUID desktops[MAX_DESKTOPS];
static int desktopCount;
static struct { void *hwnd; int desktop; } windows[MAX_WINDOWS];
static int windowCount;

static int parse(const char *s, GUID *g)
{
    unsigned int b[8];
    if (sscanf(s, " %8x-%4hx-%4hx-%2x%2x-%2x%2x%2x%2x%2x%2x", &g->data1, &g->data2, &g->data3,
               &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]) != 11) return 0;
    for (int i = 0; i < 8; i++) g->data4[i] = (uint8_t)b[i];
    return 1;
}

static void init(void)
{
    const char *list = getenv("VIRTUAL_DESKTOPS");
    if (desktopCount) return;
    for (const char *s = list; s && *s && desktopCount < MAX_DESKTOPS; s = strchr(s, ',') ? strchr(s, ',') + 1 : "")
        if (parse(s, &desktops[desktopCount])) desktopCount++;
    if (!desktopCount) {
        uint8_t *bytes = (uint8_t *)&desktops[0];
        srand((unsigned)time(NULL) ^ (unsigned)getpid());
        for (size_t i = 0; i < sizeof(GUID); i++) bytes[i] = (uint8_t)rand();
        desktops[0].data3 = (desktops[0].data3 & 0x0FFF) | 0x4000;
        desktopCount = 1;
    }
}

static int window(void *hwnd)
{
    init();
    if (!hwnd) return -1;
    for (int i = 0; i < windowCount; i++) if (windows[i].hwnd == hwnd) return i;
    if (windowCount == MAX_WINDOWS) return -1;
    windows[windowCount].hwnd = hwnd;
    windows[windowCount].desktop = 0;
    return windowCount++;
}

int32_t IsWindowOnCurrentVirtualDesktop(void *hwnd)
{
    int w = window(hwnd);
    return w >= 0 && windows[w].desktop == 0;
}

GUID GetWindowDesktopId(void *hwnd)
{
    GUID empty = { 0 };
    int w = window(hwnd);
    return w >= 0 ? desktops[windows[w].desktop] : empty;
}

int32_t MoveWindowToDesktop(void *hwnd, GUID desktop)
{
    int w = window(hwnd);
    if (w < 0) return E_INVALIDARG;
    for (int i = 0; i < desktopCount; i++)
        if (!memcmp(&desktops[i], &desktop, sizeof desktop)) { windows[w].desktop = i; return 0; }
    return E_NOTFOUND;
}
