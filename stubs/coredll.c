/* Stand-in for the device's coredll.dll, the Windows CE system library, built into libcoredll.so.
 * It is not the device: it keeps one simulated device for the window, drawing, hot key and
 * input-panel calls of DynoLib and of the OpenNETCF stand-in.
 *
 * - Windows: the top-level windows are read from the text file named by COREDLL_DESKTOP, again
 *   whenever it changes (stubs/desktop.txt tells its format): the device starts afresh with its
 *   top visible window in front. Closing, hiding and bringing to the front change the device in
 *   memory, not the file. Handles are numbered by line, topmost first.
 * - Keys: the file named by COREDLL_KEYS lists the key codes held down now, one a line. A key that
 *   becomes held while a hot key is registered for it queues a WM_HOTKEY for PeekMessage.
 * - Drawing: DCs and DIB sections come from small tables, and a call fails when its table is full.
 *   A window's DC goes back with ReleaseDC for that window; a DIB section and its bits with
 *   DeleteObject.
 * - Each change to the device is told in one line on stderr.
 * A handle the stand-in did not make, such as the program's own form, counts as a live window. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_WINDOWS 64
#define WINDOW_BASE 0x7E000000 /* window handles, far above the X window ids of the form */
#define DC_BASE 0x7D000000
#define DIB_BASE 0x7C000000
#define STOCK_BITMAP 0x7B000000
#define WNDPROC_BASE 0x7A000000
#define MAX_DCS 32
#define MAX_DIBS 16
#define MAX_HOTKEYS 32
#define MAX_MESSAGES 32
#define MAX_FILE 16384

#define WS_VISIBLE 0x10000000
#define WM_CLOSE 0x0010
#define WM_HOTKEY 0x0312

typedef struct {
	char title[128];
	int style, exstyle, pid, tid, parent, id, wndproc;
	unsigned colour; /* 0xRRGGBB */
	int closed;
} Window;

typedef struct { intptr_t window; intptr_t selected; int used; } DC;
typedef struct { int width, height, bpp, used; unsigned char *bits; } DIB;
typedef struct { intptr_t hwnd; int id; unsigned mods, vk; } HotKey;
typedef struct { void *hwnd; int message; intptr_t wParam, lParam; int time, x, y; } MSG;

static Window windows[MAX_WINDOWS];
static int count;
static int order[MAX_WINDOWS]; /* z-order of the live windows, topmost first */
static int live;
static intptr_t foreground;
static char desktop_text[MAX_FILE + 1] = "\1"; /* never the text of a file: the first read parses */

static DC dcs[MAX_DCS];
static DIB dibs[MAX_DIBS];
static HotKey hotkeys[MAX_HOTKEYS];
static int hotkey_count;
static MSG queue[MAX_MESSAGES];
static int queued;
static char keys_text[MAX_FILE + 1];
static char held[256];
static int sip_shown;

static void say(const char *format, ...)
{
	va_list args;
	va_start(args, format);
	fputs("coredll: ", stderr);
	vfprintf(stderr, format, args);
	fputc('\n', stderr);
	fflush(stderr);
	va_end(args);
}

/* Reads the file named by the variable into text; returns 1 when its text differs from before. */
static int read_changed(const char *variable, char *text)
{
	char now[MAX_FILE + 1] = "";
	const char *path = getenv(variable);
	FILE *f = path ? fopen(path, "r") : NULL;
	if (f) {
		now[fread(now, 1, MAX_FILE, f)] = 0;
		fclose(f);
	}
	if (strcmp(now, text) == 0)
		return 0;
	strcpy(text, now);
	return 1;
}

static intptr_t handle_of(int i) { return WINDOW_BASE + 1 + i; }

static int top_visible(void)
{
	for (int k = 0; k < live; k++)
		if (windows[order[k]].style & WS_VISIBLE)
			return order[k];
	return -1;
}

static intptr_t top_visible_handle(void)
{
	int i = top_visible();
	return i < 0 ? 0 : handle_of(i);
}

static void load_desktop(void)
{
	if (!read_changed("COREDLL_DESKTOP", desktop_text))
		return;
	count = live = 0;
	char text[MAX_FILE + 1];
	strcpy(text, desktop_text);
	for (char *line = strtok(text, "\r\n"); line && count < MAX_WINDOWS; line = strtok(NULL, "\r\n")) {
		char *field[9];
		int n = 0;
		if (line[0] == '#' || line[0] == 0)
			continue;
		for (char *p = line; n < 9; p++) {
			field[n++] = p;
			p = strchr(p, '|');
			if (!p)
				break;
			*p = 0;
		}
		if (n < 9)
			continue;
		Window *w = &windows[count];
		snprintf(w->title, sizeof w->title, "%s", field[0]);
		w->style = (int)strtoul(field[1], NULL, 0);
		w->exstyle = (int)strtoul(field[2], NULL, 0);
		w->pid = (int)strtol(field[3], NULL, 0);
		w->tid = (int)strtol(field[4], NULL, 0);
		w->parent = (int)strtol(field[5], NULL, 0);
		w->id = (int)strtol(field[6], NULL, 0);
		w->wndproc = (int)strtol(field[7], NULL, 0);
		w->colour = (unsigned)strtoul(field[8], NULL, 16);
		w->closed = 0;
		order[live++] = count++;
	}
	foreground = top_visible_handle();
}

/* The index of a live window of the device; -1 for a handle it did not make (a live window),
 * -2 for a handle of its own that is closed or gone, or for no handle. */
static int window_of(void *hWnd)
{
	intptr_t h = (intptr_t)hWnd;
	load_desktop();
	if (h == 0)
		return -2;
	if (h < WINDOW_BASE || h >= WINDOW_BASE + 1 + MAX_WINDOWS)
		return -1;
	int i = (int)(h - WINDOW_BASE - 1);
	return i < count && !windows[i].closed ? i : -2;
}

static int z_position(int i)
{
	for (int k = 0; k < live; k++)
		if (order[k] == i)
			return k;
	return -1;
}

/* The window in front went away: the device puts its top visible window there. */
static void front_left(intptr_t gone)
{
	if (foreground != gone)
		return;
	foreground = top_visible_handle();
	if (foreground)
		say("window %#lx \"%s\" comes to the front", (long)foreground, windows[top_visible()].title);
}

static void close_window(int i)
{
	int k = z_position(i);
	memmove(&order[k], &order[k + 1], (live - k - 1) * sizeof order[0]);
	live--;
	windows[i].closed = 1;
	say("closed window %#lx \"%s\"", (long)handle_of(i), windows[i].title);
	front_left(handle_of(i));
}

static void hide_window(int i)
{
	windows[i].style &= ~WS_VISIBLE;
	say("hid window %#lx \"%s\"", (long)handle_of(i), windows[i].title);
	front_left(handle_of(i));
}

/* Windows */

void *GetWindow(void *hWnd, unsigned cmd)
{
	int i = window_of(hWnd);
	if (i == -2 || live == 0)
		return NULL;
	if (cmd == 0) /* GW_HWNDFIRST */
		return (void *)handle_of(order[0]);
	if (cmd == 2 && i >= 0) { /* GW_HWNDNEXT */
		int k = z_position(i);
		return k + 1 < live ? (void *)handle_of(order[k + 1]) : NULL;
	}
	return NULL;
}

int GetWindowTextLength(void *hWnd)
{
	int i = window_of(hWnd);
	return i < 0 ? 0 : (int)strlen(windows[i].title);
}

int GetWindowText(void *hWnd, char *text, int maxCount)
{
	int i = window_of(hWnd);
	if (maxCount <= 0)
		return 0;
	snprintf(text, maxCount, "%s", i < 0 ? "" : windows[i].title);
	return (int)strlen(text);
}

int GetWindowLong(void *hWnd, int index)
{
	int i = window_of(hWnd);
	if (i < 0)
		return 0;
	switch (index) {
	case -16: return windows[i].style;   /* GWL_STYLE */
	case -20: return windows[i].exstyle; /* GWL_EXSTYLE */
	case -12: return windows[i].id;      /* GWL_ID */
	case -4: return windows[i].wndproc ? WNDPROC_BASE + i : 0; /* GWL_WNDPROC */
	}
	return 0;
}

void *GetParent(void *hWnd)
{
	int i = window_of(hWnd);
	return i >= 0 && windows[i].parent > 0 ? (void *)handle_of(windows[i].parent - 1) : NULL;
}

unsigned GetWindowThreadProcessId(void *hWnd, unsigned *processId)
{
	int i = window_of(hWnd);
	if (processId)
		*processId = i < 0 ? 0 : (unsigned)windows[i].pid;
	return i < 0 ? 0 : (unsigned)windows[i].tid;
}

void *GetForegroundWindow(void)
{
	load_desktop();
	return (void *)foreground;
}

int SetForegroundWindow(void *hWnd)
{
	int i = window_of(hWnd);
	if (i == -2)
		return 0;
	foreground = (intptr_t)hWnd;
	if (i >= 0) {
		int k = z_position(i);
		memmove(&order[1], &order[0], k * sizeof order[0]);
		order[0] = i;
		say("brought window %#lx \"%s\" to the front", (long)foreground, windows[i].title);
	} else {
		say("brought window %#lx (not the device's) to the front", (long)foreground);
	}
	return 1;
}

int SendMessage(void *hWnd, int msg, int wParam, int lParam)
{
	int i = window_of(hWnd);
	(void)wParam;
	(void)lParam;
	if (msg == WM_CLOSE && i >= 0)
		close_window(i);
	return 0;
}

int SetWindowPos(void *hWnd, int insertAfter, int x, int y, int cx, int cy, unsigned flags)
{
	int i = window_of(hWnd);
	(void)x, (void)y, (void)cx, (void)cy;
	if (i == -2)
		return 0;
	if (i >= 0 && insertAfter == -3 && (flags & 0x80)) /* HWND_MESSAGE, SWP_HIDEWINDOW */
		hide_window(i);
	return 1;
}

int ShowWindow(void *hWnd, int cmdShow)
{
	int i = window_of(hWnd);
	if (i == -2)
		return 0;
	if (i < 0) {
		if (cmdShow == 0) /* SW_HIDE */
			front_left((intptr_t)hWnd);
		return 1;
	}
	int was_visible = (windows[i].style & WS_VISIBLE) != 0;
	if (cmdShow == 0 && was_visible)
		hide_window(i);
	else if (cmdShow != 0)
		windows[i].style |= WS_VISIBLE;
	return was_visible;
}

/* Drawing: a window's DC remembers its window; a memory DC the DIB selected into it. */

static void *new_dc(intptr_t window)
{
	for (int d = 0; d < MAX_DCS; d++)
		if (!dcs[d].used) {
			dcs[d].used = 1;
			dcs[d].window = window;
			dcs[d].selected = STOCK_BITMAP;
			return (void *)(intptr_t)(DC_BASE + d);
		}
	return NULL;
}

static DC *dc_of(void *hdc)
{
	intptr_t d = (intptr_t)hdc - DC_BASE;
	return d >= 0 && d < MAX_DCS && dcs[d].used ? &dcs[d] : NULL;
}

void *GetDC(void *hWnd) { return new_dc((intptr_t)hWnd); }

void *GetWindowDC(void *hWnd) { return new_dc((intptr_t)hWnd); }

void *CreateCompatibleDC(void *hdc) { (void)hdc; return new_dc(0); }

static void *free_dc(void *hdc)
{
	DC *dc = dc_of(hdc);
	if (!dc)
		return NULL;
	dc->used = 0;
	return (void *)1;
}

/* A window's DC is released only with the window it was got for. */
void *ReleaseDC(void *hWnd, void *hdc)
{
	DC *dc = dc_of(hdc);
	return dc && dc->window == (intptr_t)hWnd ? free_dc(hdc) : NULL;
}

void *DeleteDC(void *hdc) { return free_dc(hdc); }

/* The DIB owns its bits until DeleteObject frees both; with every slot taken it fails. */
void *CreateDIBSection(void *hdc, const int32_t *header, unsigned usage, void **bits, void *section, unsigned offset)
{
	(void)hdc, (void)usage, (void)section, (void)offset;
	int slot = 0;
	while (slot < MAX_DIBS && dibs[slot].used)
		slot++;
	*bits = NULL;
	if (slot == MAX_DIBS)
		return NULL;
	DIB *dib = &dibs[slot];
	dib->used = 1;
	dib->width = header[1];
	dib->height = header[2];
	dib->bpp = ((const int16_t *)header)[7];
	int stride = ((dib->width * dib->bpp + 31) / 32) * 4;
	dib->bits = calloc(1, (size_t)stride * abs(dib->height));
	*bits = dib->bits;
	return (void *)(intptr_t)(DIB_BASE + slot);
}

int DeleteObject(void *object)
{
	intptr_t slot = (intptr_t)object - DIB_BASE;
	if (slot < 0 || slot >= MAX_DIBS || !dibs[slot].used)
		return 0;
	free(dibs[slot].bits);
	dibs[slot].used = 0;
	return 1;
}

void *SelectObject(void *hdc, void *object)
{
	DC *dc = dc_of(hdc);
	if (!dc)
		return NULL;
	intptr_t previous = dc->selected;
	dc->selected = (intptr_t)object;
	return (void *)previous;
}

/* A blit from a device window's DC paints that window's colour into the DIB of the destination. */
int BitBlt(void *dest, int x, int y, int width, int height, void *src, int xSrc, int ySrc, unsigned rop)
{
	DC *to = dc_of(dest), *from = dc_of(src);
	(void)xSrc, (void)ySrc, (void)rop;
	if (!to || !from)
		return 0;
	intptr_t slot = to->selected - DIB_BASE;
	int i = window_of((void *)from->window);
	if (slot < 0 || slot >= MAX_DIBS || i < 0)
		return 1;
	DIB *dib = &dibs[slot];
	int bytes = dib->bpp / 8, stride = ((dib->width * dib->bpp + 31) / 32) * 4, rows = abs(dib->height);
	for (int r = y < 0 ? 0 : y; r < y + height && r < rows; r++) {
		unsigned char *line = dib->bits + (size_t)stride * (dib->height > 0 ? rows - 1 - r : r);
		for (int c = x < 0 ? 0 : x; c < x + width && c < dib->width; c++) {
			line[c * bytes] = windows[i].colour & 0xFF;
			line[c * bytes + 1] = (windows[i].colour >> 8) & 0xFF;
			line[c * bytes + 2] = (windows[i].colour >> 16) & 0xFF;
		}
	}
	return 1;
}

void *LocalAlloc(unsigned flags, int size) { return flags & 0x40 ? calloc(1, size) : malloc(size); }

void *LocalFree(void *memory) { free(memory); return NULL; }

/* Keys */

static void load_keys(void)
{
	if (!read_changed("COREDLL_KEYS", keys_text))
		return;
	char now[256] = {0}, text[MAX_FILE + 1];
	strcpy(text, keys_text);
	for (char *line = strtok(text, " \t\r\n"); line; line = strtok(NULL, " \t\r\n"))
		now[strtol(line, NULL, 0) & 0xFF] = 1;
	for (int key = 0; key < 256; key++) {
		if (now[key] && !held[key])
			for (int h = 0; h < hotkey_count; h++)
				if (hotkeys[h].vk == (unsigned)key && queued < MAX_MESSAGES) {
					MSG *m = &queue[queued++];
					memset(m, 0, sizeof *m);
					m->hwnd = (void *)hotkeys[h].hwnd;
					m->message = WM_HOTKEY;
					m->wParam = hotkeys[h].id;
					m->lParam = hotkeys[h].mods | (key << 16);
				}
		held[key] = now[key];
	}
}

short GetAsyncKeyState(int key)
{
	load_keys();
	return held[key & 0xFF] ? (short)0x8000 : 0;
}

unsigned RegisterHotKey(void *hWnd, int id, unsigned modifiers, unsigned key)
{
	load_keys(); /* a key held already does not become held while registered */
	for (int h = 0; h < hotkey_count; h++)
		if (hotkeys[h].vk == key && hotkeys[h].mods == modifiers)
			return 0;
	if (hotkey_count == MAX_HOTKEYS)
		return 0;
	HotKey k = { (intptr_t)hWnd, id, modifiers, key };
	hotkeys[hotkey_count++] = k;
	say("registered hot key %u (modifiers %#x, id %d) for window %#lx", key, modifiers, id, (long)(intptr_t)hWnd);
	return 1;
}

static void release(int h)
{
	say("released hot key %u (modifiers %#x, id %d) of window %#lx", hotkeys[h].vk, hotkeys[h].mods, hotkeys[h].id, (long)hotkeys[h].hwnd);
	hotkeys[h] = hotkeys[--hotkey_count];
}

int UnregisterHotKey(void *hWnd, int id)
{
	for (int h = 0; h < hotkey_count; h++)
		if (hotkeys[h].hwnd == (intptr_t)hWnd && hotkeys[h].id == id) {
			release(h);
			return 1;
		}
	return 0;
}

int UnregisterFunc1(int modifiers, int key)
{
	for (int h = hotkey_count - 1; h >= 0; h--)
		if (hotkeys[h].mods == (unsigned)modifiers && hotkeys[h].vk == (unsigned)key)
			release(h);
	return 1;
}

int PeekMessage(MSG *msg, void *hWnd, int filterMin, int filterMax, int remove)
{
	load_keys();
	for (int q = 0; q < queued; q++) {
		if (hWnd && queue[q].hwnd != hWnd)
			continue;
		if ((filterMin || filterMax) && (queue[q].message < filterMin || queue[q].message > filterMax))
			continue;
		*msg = queue[q];
		if (remove & 1) /* PM_REMOVE */
			memmove(&queue[q], &queue[q + 1], (--queued - q) * sizeof queue[0]);
		return 1;
	}
	return 0;
}

/* Input panel */

static void show_input(int shown)
{
	if (shown != sip_shown)
		say("input panel %s", shown ? "shown" : "hidden");
	sip_shown = shown;
}

int SipShowIM(unsigned char flag)
{
	show_input(flag & 1); /* SIPF_ON */
	return 1;
}

int SHSipPreference(void *hWnd, int state)
{
	(void)hWnd;
	if (state == 0) /* SIP_UP */
		show_input(1);
	else if (state == 1 || state == 2) /* SIP_DOWN, SIP_FORCEDOWN */
		show_input(0);
	return 1;
}
