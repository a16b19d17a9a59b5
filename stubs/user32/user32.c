/*
 * Stand-in for the Windows user32.dll keyboard/window calls the program makes,
 * implemented on the X display (Xlib + XTest) so it can run under Mono on Linux.
 * Mono maps DllImport("user32.dll") to libuser32.so found on LD_LIBRARY_PATH.
 *
 *   GetAsyncKeyState   virtual-key -> X keysym -> keycode, read with XQueryKeymap
 *   keybd_event        virtual-key -> keycode, sent with XTestFakeKeyEvent
 *   GetForegroundWindow           top-level ancestor (child of root) of the X input focus;
 *                                 with PointerRoot focus, the top-level window under the pointer
 *   GetWindowThreadProcessId      _NET_WM_PID of the window (or an ancestor or descendant),
 *                                 else the owning client's pid from the X-Resource extension
 *   GetWindowText(W)   _NET_WM_NAME / WM_NAME as UTF-16
 *   RegisterHotKey / UnregisterHotKey   bookkeeping only (no key grabs, no WM_HOTKEY)
 *   DestroyIcon        no-op (Mono's System.Drawing calls it once a libuser32 exists)
 *
 * Uses a private Display connection, serialized by one mutex.
 * Build: gcc -shared -fPIC -O2 -o libuser32.so user32.c -lX11 -lXtst -lpthread
 */
#include <X11/Xlibint.h>   /* raw X-Resource request, see xres_pid */
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
typedef int WINBOOL;   /* Win32 BOOL: 32-bit (Xmd.h has its own BOOL) */

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;

static Display *display(void) { return dpy ? dpy : (dpy = XOpenDisplay(NULL)); }   /* mu held */

/* X errors (e.g. BadWindow for a window that just vanished) must not kill the process.
 * Xlib's handler is process-wide, so ours is installed only around our own requests. */
static int ignore_error(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }
static XErrorHandler begin_x(void) { return XSetErrorHandler(ignore_error); }
static void end_x(XErrorHandler old) { XSync(dpy, False); XSetErrorHandler(old); }

/* ---- virtual-key map ---- */
static const struct { unsigned char vk; KeySym ks[3]; } vkmap[] = {
    {0x08, {XK_BackSpace}}, {0x09, {XK_Tab}}, {0x0D, {XK_Return, XK_KP_Enter}},
    {0x10, {XK_Shift_L, XK_Shift_R}}, {0x11, {XK_Control_L, XK_Control_R}},
    {0x12, {XK_Alt_L, XK_Alt_R, XK_ISO_Level3_Shift}}, {0x13, {XK_Pause}},
    {0x14, {XK_Caps_Lock}}, {0x1B, {XK_Escape}}, {0x20, {XK_space}},
    {0x21, {XK_Prior}}, {0x22, {XK_Next}}, {0x23, {XK_End}}, {0x24, {XK_Home}},
    {0x25, {XK_Left}}, {0x26, {XK_Up}}, {0x27, {XK_Right}}, {0x28, {XK_Down}},
    {0x2D, {XK_Insert}}, {0x2E, {XK_Delete}},
    {0x5B, {XK_Super_L}}, {0x5C, {XK_Super_R}}, {0x5D, {XK_Menu}},
    {0xA0, {XK_Shift_L}}, {0xA1, {XK_Shift_R}}, {0xA2, {XK_Control_L}},
    {0xA3, {XK_Control_R}}, {0xA4, {XK_Alt_L}}, {0xA5, {XK_Alt_R, XK_ISO_Level3_Shift}},
};

/* Fills ks[0..2] (0 = unused); returns 0 if the key is unknown. */
static int vk_keysyms(int vk, KeySym ks[3])
{
    ks[0] = ks[1] = ks[2] = 0;
    if (vk >= 'A' && vk <= 'Z') ks[0] = XK_a + (vk - 'A');
    else if (vk >= '0' && vk <= '9') ks[0] = XK_0 + (vk - '0');
    else if (vk >= 0x70 && vk <= 0x87) ks[0] = XK_F1 + (vk - 0x70);   /* F1..F24 */
    else for (size_t i = 0; i < sizeof vkmap / sizeof vkmap[0]; i++)
        if (vkmap[i].vk == vk) { memcpy(ks, vkmap[i].ks, sizeof vkmap[i].ks); break; }
    return ks[0] != 0;
}

EXPORT short GetAsyncKeyState(int vKey)
{
    KeySym ks[3];
    char keys[32];
    short r = 0;
    if (!vk_keysyms(vKey, ks)) return 0;
    pthread_mutex_lock(&mu);
    if (display() && XQueryKeymap(dpy, keys)) {
        for (int i = 0; i < 3 && ks[i]; i++) {
            KeyCode kc = XKeysymToKeycode(dpy, ks[i]);
            if (kc && (keys[kc >> 3] >> (kc & 7)) & 1) { r = INT16_MIN; break; }  /* 0x8000 */
        }
    }
    pthread_mutex_unlock(&mu);
    return r;
}

EXPORT void keybd_event(unsigned char bVk, unsigned char bScan, uint32_t dwFlags, uintptr_t dwExtraInfo)
{
    KeySym ks[3];
    (void)bScan; (void)dwExtraInfo;
    if (!vk_keysyms(bVk, ks)) return;
    pthread_mutex_lock(&mu);
    if (display()) {
        KeyCode kc = 0;
        for (int i = 0; i < 3 && ks[i] && !kc; i++) kc = XKeysymToKeycode(dpy, ks[i]);
        if (kc) { XTestFakeKeyEvent(dpy, kc, !(dwFlags & 2 /* KEYEVENTF_KEYUP */), CurrentTime); XFlush(dpy); }
    }
    pthread_mutex_unlock(&mu);
}

/* ---- windows ---- */
EXPORT void *GetForegroundWindow(void)
{
    Window w = 0, root, parent, *kids;
    unsigned int n;
    int revert;
    pthread_mutex_lock(&mu);
    if (display()) {
        XErrorHandler old = begin_x();
        XGetInputFocus(dpy, &w, &revert);
        if (w == PointerRoot) {
            /* Without a window manager the focus stays PointerRoot: keys go to the window under the pointer */
            Window child = 0;
            int rx, ry, wx, wy;
            unsigned int mask;
            XQueryPointer(dpy, DefaultRootWindow(dpy), &root, &child, &rx, &ry, &wx, &wy, &mask);
            w = child;
        }
        while (w) {
            if (!XQueryTree(dpy, w, &root, &parent, &kids, &n)) { w = 0; break; }
            if (kids) XFree(kids);
            if (w == root) { w = 0; break; }
            if (parent == root || parent == 0) break;
            w = parent;
        }
        end_x(old);
    }
    pthread_mutex_unlock(&mu);
    return (void *)(uintptr_t)w;
}

typedef int (*prop_fn)(Window w, void *out);

/* Descendants of w, depth first, a few levels deep; first one where get() succeeds. */
static int search_down(Window w, int depth, prop_fn get, void *out)
{
    Window root, parent, *kids = NULL;
    unsigned int n = 0;
    int found = 0;
    if (depth <= 0 || !XQueryTree(dpy, w, &root, &parent, &kids, &n)) return 0;
    for (unsigned int i = 0; i < n && !found; i++)
        found = get(kids[i], out) || search_down(kids[i], depth - 1, get, out);
    if (kids) XFree(kids);
    return found;
}

/* w itself, then its ancestors up to the top-level (Mono's Form.Handle is a child of the
 * top-level window that carries the title), then w's descendants. */
static int lookup(Window w, prop_fn get, void *out)
{
    Window root, parent, *kids;
    unsigned int n;
    for (Window a = w; a; a = parent) {
        if (get(a, out)) return 1;
        if (!XQueryTree(dpy, a, &root, &parent, &kids, &n)) return 0;
        if (kids) XFree(kids);
        if (parent == root) break;
    }
    return search_down(w, 4, get, out);
}

static int get_pid(Window w, void *out)
{
    Atom type; int fmt; unsigned long nitems, after; unsigned char *data = NULL; int ok = 0;
    Atom a = XInternAtom(dpy, "_NET_WM_PID", False);
    if (XGetWindowProperty(dpy, w, a, 0, 1, False, XA_CARDINAL, &type, &fmt, &nitems, &after, &data) == Success
        && type == XA_CARDINAL && fmt == 32 && nitems == 1) {
        *(uint32_t *)out = (uint32_t)*(unsigned long *)data;   /* format-32 data is a long array */
        ok = 1;
    }
    if (data) XFree(data);
    return ok;
}

/* Mono's WinForms windows carry no _NET_WM_PID: ask the X-Resource extension (1.2,
 * XResQueryClientIds with the PID mask) for the pid of the client that owns the window.
 * Raw request through Xlib's extension API, so no libXRes is needed. */
static uint32_t xres_pid(Window w)
{
    int op, ev, er;
    uint32_t pid = 0;
    struct { CARD8 reqType, minor; CARD16 length; CARD32 numSpecs, client, mask; } *req;
    xGenericReply rep;
    if (!XQueryExtension(dpy, "X-Resource", &op, &ev, &er)) return 0;
    LockDisplay(dpy);
    req = (void *)_XGetRequest(dpy, 0, sizeof *req);
    req->reqType = (CARD8)op; req->minor = 4;
    req->numSpecs = 1; req->client = (CARD32)w; req->mask = 2; /* XRES_CLIENT_ID_PID_MASK */
    if (_XReply(dpy, (xReply *)&rep, 0, xFalse)) {
        unsigned long len = (unsigned long)rep.length * 4;
        CARD32 buf[64];
        if (len <= sizeof buf) {
            _XRead(dpy, (char *)buf, (long)len);
            /* each ClientIdValue: client, mask, length in bytes, value */
            for (unsigned long i = 0; i + 3 <= len / 4; i += 3 + buf[i + 2] / 4)
                if ((buf[i + 1] & 2) && buf[i + 2] == 4 && i + 4 <= len / 4) { pid = buf[i + 3]; break; }
        } else _XEatDataWords(dpy, rep.length);
    }
    UnlockDisplay(dpy);
    SyncHandle();
    return pid;
}

EXPORT uint32_t GetWindowThreadProcessId(void *hWnd, uint32_t *processId)
{
    uint32_t pid = 0;
    if (hWnd) {
        pthread_mutex_lock(&mu);
        if (display()) {
            XErrorHandler old = begin_x();
            if (!lookup((Window)(uintptr_t)hWnd, get_pid, &pid))
                pid = xres_pid((Window)(uintptr_t)hWnd);
            end_x(old);
        }
        pthread_mutex_unlock(&mu);
    }
    if (processId) *processId = pid;
    return pid;   /* pseudo thread id: nonzero when found */
}

struct name { char *s; int xfree; };   /* xfree: s came from XFetchName */

static int get_name(Window w, void *out)
{
    struct name *nm = out;
    Atom type; int fmt; unsigned long nitems, after; unsigned char *data = NULL;
    Atom a = XInternAtom(dpy, "_NET_WM_NAME", False), utf8 = XInternAtom(dpy, "UTF8_STRING", False);
    if (XGetWindowProperty(dpy, w, a, 0, 4096, False, utf8, &type, &fmt, &nitems, &after, &data) == Success
        && type == utf8 && fmt == 8 && data && nitems > 0) {
        nm->s = (char *)data; nm->xfree = 1;   /* Xlib NUL-terminates property data */
        return 1;
    }
    if (data) XFree(data);
    char *s = NULL;
    if (XFetchName(dpy, w, &s) && s) {
        if (*s) { nm->s = s; nm->xfree = 1; return 1; }
        XFree(s);
    }
    return 0;
}

/* UTF-8 to UTF-16 (invalid bytes taken as Latin-1); count includes the terminating 0. */
static int utf8_to_utf16(const unsigned char *s, uint16_t *out, int count)
{
    int n = 0;
    if (count <= 0) return 0;
    while (*s) {
        uint32_t c = *s; int len = 1;
        if (c >= 0xC2 && c <= 0xDF && (s[1] & 0xC0) == 0x80) { c = ((c & 0x1F) << 6) | (s[1] & 0x3F); len = 2; }
        else if (c >= 0xE0 && c <= 0xEF && (s[1] & 0xC0) == 0x80 && (s[2] & 0xC0) == 0x80) {
            c = ((c & 0x0F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); len = 3;
        } else if (c >= 0xF0 && c <= 0xF4 && (s[1] & 0xC0) == 0x80 && (s[2] & 0xC0) == 0x80 && (s[3] & 0xC0) == 0x80) {
            c = ((c & 0x07) << 18) | ((s[1] & 0x3F) << 12) | ((s[2] & 0x3F) << 6) | (s[3] & 0x3F); len = 4;
        }
        int units = c >= 0x10000 ? 2 : 1;
        if (n + units > count - 1) break;
        if (units == 2) { c -= 0x10000; out[n++] = (uint16_t)(0xD800 | (c >> 10)); out[n++] = (uint16_t)(0xDC00 | (c & 0x3FF)); }
        else out[n++] = (uint16_t)c;
        s += len;
    }
    out[n] = 0;
    return n;
}

EXPORT int GetWindowTextW(void *hWnd, uint16_t *text, int count)
{
    struct name nm = {NULL, 0};
    int n = 0;
    if (text && count > 0) text[0] = 0;
    if (!hWnd || !text || count <= 0) return 0;
    pthread_mutex_lock(&mu);
    if (display()) {
        XErrorHandler old = begin_x();
        if (lookup((Window)(uintptr_t)hWnd, get_name, &nm)) {
            n = utf8_to_utf16((const unsigned char *)nm.s, text, count);
            if (nm.xfree) XFree(nm.s);
        }
        end_x(old);
    }
    pthread_mutex_unlock(&mu);
    return n;
}

EXPORT int GetWindowText(void *hWnd, uint16_t *text, int count) { return GetWindowTextW(hWnd, text, count); }

/* ---- hot keys: remembered, never grabbed ---- */
static struct { void *hwnd; int id; uint32_t mods, vk; int used; } hotkeys[64];

EXPORT WINBOOL RegisterHotKey(void *hWnd, int id, uint32_t fsModifiers, uint32_t vk)
{
    int slot = -1;
    pthread_mutex_lock(&mu);
    for (int i = 0; i < 64; i++) {
        if (hotkeys[i].used && hotkeys[i].hwnd == hWnd && hotkeys[i].id == id) { slot = i; break; }
        if (!hotkeys[i].used && slot < 0) slot = i;
    }
    if (slot >= 0) { hotkeys[slot].hwnd = hWnd; hotkeys[slot].id = id; hotkeys[slot].mods = fsModifiers;
                     hotkeys[slot].vk = vk; hotkeys[slot].used = 1; }
    pthread_mutex_unlock(&mu);
    return slot >= 0;
}

EXPORT WINBOOL UnregisterHotKey(void *hWnd, int id)
{
    WINBOOL ok = 0;
    pthread_mutex_lock(&mu);
    for (int i = 0; i < 64; i++)
        if (hotkeys[i].used && hotkeys[i].hwnd == hWnd && hotkeys[i].id == id) { hotkeys[i].used = 0; ok = 1; }
    pthread_mutex_unlock(&mu);
    return ok;
}

EXPORT WINBOOL DestroyIcon(void *hIcon) { (void)hIcon; return 1; }
