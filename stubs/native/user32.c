/* Stand-in for the user32.dll functions that WindowsFormsAero imports (SendMessageW, GetWindowInfo,
   GetClassNameW, GetWindowTextW, SetWindowTextW). Windows' window manager does not exist here: a
   window is a record in a list, with a class atom and name, a text and a procedure that SendMessageW
   calls. The comctl32 stand-in creates and destroys its dialog windows through the two Stub* calls. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef intptr_t (*WndProc)(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam);

typedef struct Window {
    struct Window *next;
    uint16_t atom, cls[64], text[256];
    WndProc proc;
    void *data;
} Window;

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct {
    uint32_t cbSize;
    RECT rcWindow, rcClient;
    uint32_t dwStyle, dwExStyle, dwWindowStatus, cxWindowBorders, cyWindowBorders;
    uint16_t atomWindowType, wCreatorVersion;
} WINDOWINFO;

static Window *windows;

static int copy_text(uint16_t *dst, int size, const uint16_t *src)
{
    int n = 0;
    if (size <= 0) return 0;
    while (src && src[n] && n < size - 1) { dst[n] = src[n]; n++; }
    dst[n] = 0;
    return n;
}

static Window *find(void *hwnd)
{
    for (Window *w = windows; w; w = w->next) if (w == hwnd) return w;
    return NULL;
}

void *StubCreateWindow(uint16_t atom, const uint16_t *cls, const uint16_t *text, WndProc proc, void *data)
{
    Window *w = calloc(1, sizeof *w);
    w->atom = atom;
    copy_text(w->cls, 64, cls);
    copy_text(w->text, 256, text);
    w->proc = proc;
    w->data = data;
    w->next = windows;
    windows = w;
    return w;
}

void StubDestroyWindow(void *hwnd)
{
    for (Window **p = &windows; *p; p = &(*p)->next)
        if (*p == hwnd) { *p = ((Window *)hwnd)->next; free(hwnd); return; }
}

void *StubGetWindowData(void *hwnd)
{
    Window *w = find(hwnd);
    return w ? w->data : NULL;
}

intptr_t SendMessageW(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
    Window *w = find(hwnd);
    return w && w->proc ? w->proc(hwnd, msg, wParam, lParam) : 0;
}

int32_t GetWindowInfo(void *hwnd, WINDOWINFO *info)
{
    Window *w = find(hwnd);
    if (!w || !info) return 0;
    memset(info, 0, sizeof *info);
    info->cbSize = sizeof *info;
    info->dwStyle = 0x10C00000; /* WS_VISIBLE | WS_CAPTION */
    info->dwWindowStatus = 1;   /* WS_ACTIVECAPTION */
    info->atomWindowType = w->atom;
    info->wCreatorVersion = 0x0600;
    return 1;
}

int32_t GetClassNameW(void *hwnd, uint16_t *buffer, int32_t size)
{
    Window *w = find(hwnd);
    return w ? copy_text(buffer, size, w->cls) : 0;
}

int32_t GetWindowTextW(void *hwnd, uint16_t *buffer, int32_t size)
{
    Window *w = find(hwnd);
    if (!w) { if (buffer && size > 0) buffer[0] = 0; return 0; }
    return copy_text(buffer, size, w->text);
}

int32_t SetWindowTextW(void *hwnd, const uint16_t *text)
{
    Window *w = find(hwnd);
    if (w) copy_text(w->text, 256, text);
    return w != NULL;
}
