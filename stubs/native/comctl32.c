/* Stand-in for comctl32.dll (common controls v6) TaskDialogIndirect. Nothing is drawn and no user is
   there: the dialog is a window of the user32 stand-in whose procedure takes the TDM_* messages; it
   sends the callback its notifications in Windows' order (constructed, created, timer ticks when
   asked, clicks, destroyed) and, unless a click ends it, closes with the default button. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define S_FALSE 1
#define E_INVALIDARG ((int32_t)0x80070057)
#define WM_USER 0x400
#define MAX_ITEMS 64
#define TIMER_TICKS 5

enum { TDN_CREATED, TDN_NAVIGATED, TDN_BUTTON_CLICKED, TDN_HYPERLINK_CLICKED, TDN_TIMER, TDN_DESTROYED,
       TDN_RADIO_BUTTON_CLICKED, TDN_DIALOG_CONSTRUCTED, TDN_VERIFICATION_CLICKED, TDN_HELP,
       TDN_EXPANDO_BUTTON_CLICKED };
enum { TDM_NAVIGATE_PAGE = WM_USER + 101, TDM_CLICK_BUTTON, TDM_SET_MARQUEE_PROGRESS_BAR,
       TDM_SET_PROGRESS_BAR_STATE, TDM_SET_PROGRESS_BAR_RANGE, TDM_SET_PROGRESS_BAR_POS,
       TDM_SET_PROGRESS_BAR_MARQUEE, TDM_CLICK_RADIO_BUTTON = WM_USER + 110, TDM_ENABLE_BUTTON,
       TDM_ENABLE_RADIO_BUTTON, TDM_CLICK_VERIFICATION,
       TDM_SET_BUTTON_ELEVATION_REQUIRED_STATE = WM_USER + 115 };
enum { TDF_VERIFICATION_FLAG_CHECKED = 0x100, TDF_SHOW_MARQUEE_PROGRESS_BAR = 0x400,
       TDF_CALLBACK_TIMER = 0x800, TDF_NO_DEFAULT_RADIO_BUTTON = 0x4000 };

typedef int32_t (*Callback)(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam, intptr_t data);
typedef intptr_t (*WndProc)(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam);

void *StubCreateWindow(uint16_t atom, const uint16_t *cls, const uint16_t *text, WndProc proc, void *data);
void StubDestroyWindow(void *hwnd);
void *StubGetWindowData(void *hwnd);
int32_t SetWindowTextW(void *hwnd, const uint16_t *text);

#pragma pack(push, 1)
typedef struct { int32_t id; const uint16_t *text; } TASKDIALOG_BUTTON;
typedef struct {
    uint32_t cbSize;
    void *hwndParent, *hInstance;
    int32_t dwFlags, dwCommonButtons;
    const uint16_t *pszWindowTitle;
    void *hMainIcon;
    const uint16_t *pszMainInstruction, *pszContent;
    uint32_t cButtons;
    const TASKDIALOG_BUTTON *pButtons;
    int32_t nDefaultButton;
    uint32_t cRadioButtons;
    const TASKDIALOG_BUTTON *pRadioButtons;
    int32_t nDefaultRadioButton;
    const uint16_t *pszVerificationText, *pszExpandedInformation, *pszExpandedControlText,
                   *pszCollapsedControlText;
    void *hFooterIcon;
    const uint16_t *pszFooter;
    Callback pfCallback;
    intptr_t lpCallbackData;
    uint32_t cxWidth;
} TASKDIALOGCONFIG;
#pragma pack(pop)

typedef struct { int id, enabled, shield; } Item;
typedef struct { Item items[MAX_ITEMS]; int count; } Items;

typedef struct {
    void *hwnd;
    Callback callback;
    intptr_t data;
    int flags, verification, checked, radio, defaultButton, closed, button;
    int32_t failure;
    Items buttons, radios;
    int marquee, marqueeRunning, marqueeSpeed, barState, barMin, barMax, barPos;
} Dialog;

static Dialog last; /* the dialog as its last TDM_* message left it, for StubGetProgressBar */
static const uint16_t DIALOG_CLASS[] = { '#', '3', '2', '7', '7', '0', 0 };
static const struct { int flag, id; } COMMON[] = { { 1, 1 }, { 2, 6 }, { 4, 7 }, { 8, 2 }, { 0x10, 4 }, { 0x20, 8 } };

static void add(Items *items, int id)
{
    if (items->count < MAX_ITEMS) items->items[items->count++] = (Item){ id, 1, 0 };
}

static Item *find(Items *items, uintptr_t id)
{
    for (int i = 0; i < items->count; i++) if (items->items[i].id == (int)id) return &items->items[i];
    return NULL;
}

static int32_t notify(Dialog *d, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
    int32_t hr = d->callback ? d->callback(d->hwnd, msg, wParam, lParam, d->data) : S_OK;
    if (hr < 0 && !d->failure) { d->failure = hr; d->closed = 1; }
    return hr;
}

static void load(Dialog *d, const TASKDIALOGCONFIG *c)
{
    d->callback = c->pfCallback;
    d->data = c->lpCallbackData;
    d->flags = c->dwFlags;
    d->verification = c->pszVerificationText != NULL;
    d->checked = (c->dwFlags & TDF_VERIFICATION_FLAG_CHECKED) != 0;
    d->marquee = (c->dwFlags & TDF_SHOW_MARQUEE_PROGRESS_BAR) != 0;
    d->barMin = 0; d->barMax = 100; d->barPos = 0; d->barState = 1;
    d->buttons.count = d->radios.count = 0;
    for (uint32_t i = 0; i < c->cButtons; i++) add(&d->buttons, c->pButtons[i].id);
    for (size_t i = 0; i < sizeof COMMON / sizeof COMMON[0]; i++)
        if (c->dwCommonButtons & COMMON[i].flag) add(&d->buttons, COMMON[i].id);
    if (!d->buttons.count) add(&d->buttons, 1);
    d->defaultButton = find(&d->buttons, c->nDefaultButton) ? c->nDefaultButton : d->buttons.items[0].id;
    for (uint32_t i = 0; i < c->cRadioButtons; i++) add(&d->radios, c->pRadioButtons[i].id);
    d->radio = 0;
    if (d->radios.count && !(c->dwFlags & TDF_NO_DEFAULT_RADIO_BUTTON))
        d->radio = find(&d->radios, c->nDefaultRadioButton) ? c->nDefaultRadioButton : d->radios.items[0].id;
    SetWindowTextW(d->hwnd, c->pszWindowTitle);
}

static intptr_t procedure(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
    Dialog *d = StubGetWindowData(hwnd);
    Item *item;
    intptr_t previous = 0;
    if (!d) return 0;
    switch (msg) {
    case TDM_NAVIGATE_PAGE:
        load(d, (const TASKDIALOGCONFIG *)lParam);
        if (notify(d, TDN_DIALOG_CONSTRUCTED, 0, 0) >= 0) notify(d, TDN_NAVIGATED, 0, 0);
        break;
    case TDM_CLICK_BUTTON:
        item = find(&d->buttons, wParam);
        if (item && item->enabled && !d->closed && notify(d, TDN_BUTTON_CLICKED, wParam, 0) == S_OK) {
            d->button = (int)wParam;
            d->closed = 1;
        }
        break;
    case TDM_CLICK_RADIO_BUTTON:
        item = find(&d->radios, wParam);
        if (item && item->enabled && !d->closed) {
            d->radio = (int)wParam;
            notify(d, TDN_RADIO_BUTTON_CLICKED, wParam, 0);
        }
        break;
    case TDM_CLICK_VERIFICATION:
        if (d->verification && !d->closed) {
            d->checked = wParam != 0;
            notify(d, TDN_VERIFICATION_CLICKED, d->checked, 0);
        }
        break;
    case TDM_ENABLE_BUTTON:
    case TDM_ENABLE_RADIO_BUTTON:
        item = find(msg == TDM_ENABLE_BUTTON ? &d->buttons : &d->radios, wParam);
        if (item) item->enabled = lParam != 0;
        break;
    case TDM_SET_BUTTON_ELEVATION_REQUIRED_STATE:
        item = find(&d->buttons, wParam);
        if (item) item->shield = lParam != 0;
        return item != NULL;
    case TDM_SET_MARQUEE_PROGRESS_BAR:
        d->marquee = wParam != 0;
        return 1;
    case TDM_SET_PROGRESS_BAR_MARQUEE:
        d->marqueeRunning = wParam != 0;
        d->marqueeSpeed = (int)lParam;
        return 1;
    case TDM_SET_PROGRESS_BAR_STATE:
        previous = d->barState;
        d->barState = (int)wParam;
        break;
    case TDM_SET_PROGRESS_BAR_RANGE:
        previous = (d->barMax << 16) | (d->barMin & 0xFFFF);
        d->barMin = (int16_t)(lParam & 0xFFFF);
        d->barMax = (int16_t)((lParam >> 16) & 0xFFFF);
        break;
    case TDM_SET_PROGRESS_BAR_POS:
        previous = d->barPos;
        d->barPos = (int)wParam;
        break;
    }
    last = *d;
    return previous;
}

/* Not in comctl32: the bar's range, position and state as last sent to a dialog, for tests and examples. */
void StubGetProgressBar(int32_t *bar)
{
    bar[0] = last.barMin; bar[1] = last.barMax; bar[2] = last.barPos; bar[3] = last.barState;
}

int32_t TaskDialogIndirect(const TASKDIALOGCONFIG *config, int32_t *button, int32_t *radio, int32_t *checked)
{
    int32_t hr;
    Dialog *d;
    if (!config || config->cbSize != sizeof *config) return E_INVALIDARG;
    d = calloc(1, sizeof *d);
    d->hwnd = StubCreateWindow(0x8002, DIALOG_CLASS, config->pszWindowTitle, procedure, d);
    load(d, config);
    if (notify(d, TDN_DIALOG_CONSTRUCTED, 0, 0) >= 0 && !d->closed) notify(d, TDN_CREATED, 0, 0);
    for (int tick = 0, ms = 0; tick < TIMER_TICKS && !d->closed && (d->flags & TDF_CALLBACK_TIMER); tick++) {
        ms += 200;
        if (notify(d, TDN_TIMER, ms, 0) == S_FALSE) ms = 0;
    }
    if (!d->closed) { d->button = d->defaultButton; d->closed = 1; }
    notify(d, TDN_DESTROYED, 0, 0);
    hr = d->failure;
    if (button) *button = hr < 0 ? 0 : d->button;
    if (radio) *radio = hr < 0 ? 0 : d->radio;
    if (checked) *checked = hr < 0 ? 0 : d->checked;
    StubDestroyWindow(d->hwnd);
    free(d);
    return hr;
}
