/* Stand-in for the user32.dll functions that de.ixvivia.Charis and de.ixvivia.Charis.Forms.Tools
 * import (reached through <dllmap> in their .config files). There are no native windows here:
 * Mono's WinForms keeps its own, so this library only keeps the state that these calls imply. */
#include <stdint.h>
#include <string.h>

#define MAX_MESSAGES 64
#define MAX_WINDOWS 64

static char registered[MAX_MESSAGES][256];
static int registered_count;
static void *foreground;
static void *windows[MAX_WINDOWS];
static unsigned window_states[MAX_WINDOWS];
static int window_count;

typedef struct { int32_t x, y; } POINT;

/* Same name, same id; ids start at 0xC000 like registered window messages do. */
int RegisterWindowMessage(const char *name) {
  if (!name || !*name)
    return 0;
  for (int i = 0; i < registered_count; i++)
    if (strcmp(registered[i], name) == 0)
      return 0xC000 + i;
  if (registered_count == MAX_MESSAGES)
    return 0;
  strncpy(registered[registered_count], name, sizeof registered[0] - 1);
  return 0xC000 + registered_count++;
}

int RegisterWindowMessageA(const char *name) { return RegisterWindowMessage(name); }

int SetForegroundWindow(void *hwnd) {
  if (!hwnd)
    return 0;
  foreground = hwnd;
  return 1;
}

/* Returns whether the window was shown before, as ShowWindow does. */
int ShowWindow(void *hwnd, unsigned cmd) {
  int i;
  for (i = 0; i < window_count && windows[i] != hwnd; i++)
    ;
  if (i == window_count) {
    if (window_count == MAX_WINDOWS)
      return 0;
    windows[window_count++] = hwnd;
    window_states[i] = 1;
  }
  int was_visible = window_states[i] != 0;
  window_states[i] = cmd;
  return was_visible;
}

/* No native window lies under any point. */
void *WindowFromPoint(POINT pt) { (void)pt; return 0; }

/* There is no native receiver: nothing is delivered, so the result is 0. */
intptr_t SendMessage(void *hwnd, int msg, intptr_t wp, intptr_t lp) {
  (void)hwnd; (void)msg; (void)wp; (void)lp;
  return 0;
}

/* A posted message is accepted for a known message id only. */
int PostMessage(void *hwnd, int msg, intptr_t wp, intptr_t lp) {
  (void)hwnd; (void)wp; (void)lp;
  return msg >= 0xC000 && msg < 0xC000 + registered_count;
}
