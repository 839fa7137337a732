/* Stand-in for Windows' user32.dll on X11, built into libuser32.so beside Feldbuch.exe, where
 * Mono looks for DllImport("user32.dll"). It holds just the functions src/Native.cs declares and
 * does their work with Xlib and the X-Resource extension. Under Mono a window handle is the
 * window's X id. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/extensions/XRes.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <string.h>
#include <unistd.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

static Display *display;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* One connection for the calls; Mono calls from its UI thread and the OCR worker. */
static Display *open_display(void) {
    if (!display) { XInitThreads(); display = XOpenDisplay(NULL); }
    return display;
}

int DestroyIcon(void *icon) { return 1; }
int SetProcessDpiAwarenessContext(void *context) { return 1; }
int SetProcessDPIAware(void) { return 1; }

/* The child of the root that holds w: the top-level window as the window manager stacks it. */
static Window top_level(Display *d, Window w) {
    Window root = DefaultRootWindow(d), parent, *children;
    unsigned int count;
    while (w && w != root) {
        if (!XQueryTree(d, w, &root, &parent, &children, &count)) return 0;
        if (children) XFree(children);
        if (parent == root) return w;
        w = parent;
    }
    return 0;
}

/* The process of the client that created w, through the X-Resource extension; 0 if unknown. */
static pid_t owner(Display *d, Window w) {
    XResClientIdSpec spec = { w, XRES_CLIENT_ID_PID_MASK };
    long count = 0; XResClientIdValue *values = NULL; pid_t found = 0;
    if (!w || XResQueryClientIds(d, 1, &spec, &count, &values) != Success) return 0;
    for (long i = 0; i < count; i++) if (XResGetClientPid(&values[i]) > 0) found = XResGetClientPid(&values[i]);
    XResClientIdsDestroy(count, values);
    return found;
}

static Window under_pointer(Display *d) {
    Window root, parent, child, *children; int x, y, wx, wy; unsigned int mask, count; Window found = 0;
    if (!XQueryPointer(d, DefaultRootWindow(d), &root, &child, &x, &y, &wx, &wy, &mask)) return 0;
    if (!XQueryTree(d, root, &root, &parent, &children, &count)) return 0;
    for (int i = (int)count - 1; i >= 0 && !found; i--) { /* top of the stack first */
        XWindowAttributes a;
        if (!XGetWindowAttributes(d, children[i], &a) || a.map_state != IsViewable || a.class == InputOnly) continue;
        if (x < a.x || y < a.y || x >= a.x + a.width + 2 * a.border_width || y >= a.y + a.height + 2 * a.border_width) continue;
        if (owner(d, children[i]) != getpid()) found = children[i];
    }
    if (children) XFree(children);
    return found;
}

void *GetForegroundWindow(void) {
    pthread_mutex_lock(&lock);
    Display *d = open_display(); Window focus = 0, result = 0; int revert;
    if (d) {
        XGetInputFocus(d, &focus, &revert);
        /* With focus following the pointer (a bare X server), the window under the pointer has the
         * keys. The pointer passes through the caller's own windows, as through the click-through,
         * never-activated overlay on Windows; else the overlay would hide itself whenever shown
         * under the pointer, and show again once hidden. */
        if (focus == PointerRoot || focus == None) result = under_pointer(d);
        else result = top_level(d, focus);
    }
    pthread_mutex_unlock(&lock);
    return (void *)result;
}

unsigned int GetWindowThreadProcessId(void *window, int *process) {
    pthread_mutex_lock(&lock);
    Display *d = open_display();
    *process = d ? owner(d, (Window)window) : 0;
    pthread_mutex_unlock(&lock);
    return *process != 0;
}

int GetClientRect(void *window, RECT *rect) {
    pthread_mutex_lock(&lock);
    Display *d = open_display(); XWindowAttributes a; int ok = d && window && XGetWindowAttributes(d, (Window)window, &a);
    if (ok) { rect->left = rect->top = 0; rect->right = a.width; rect->bottom = a.height; }
    pthread_mutex_unlock(&lock);
    return ok;
}

int ClientToScreen(void *window, POINT *point) {
    pthread_mutex_lock(&lock);
    Display *d = open_display(); Window child; int x, y;
    int ok = d && window && XTranslateCoordinates(d, (Window)window, DefaultRootWindow(d), point->x, point->y, &x, &y, &child);
    if (ok) { point->x = x; point->y = y; }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Hotkeys: grabbed on the root of a second connection, whose thread waits for the key presses
 * and posts WM_HOTKEY to the registering window as Mono's X11 driver posts messages. */
#define HOTKEYS 32
static struct { Window window; int id; unsigned int modifiers; KeyCode code; } hotkeys[HOTKEYS];
static Display *keys;
static pthread_t listener;
static int refused;

static int on_error(Display *d, XErrorEvent *e) { if (e->error_code == BadAccess) refused = 1; return 0; }

static void *listen_keys(void *unused) {
    Atom posted = XInternAtom(keys, "_SWF_PostMessageAtom", False);
    for (;;) {
        XEvent e; XNextEvent(keys, &e);
        if (e.type != KeyPress) continue;
        unsigned int modifiers = e.xkey.state & (ShiftMask | ControlMask | Mod1Mask);
        pthread_mutex_lock(&lock);
        for (int i = 0; i < HOTKEYS; i++) {
            if (!hotkeys[i].window || hotkeys[i].code != e.xkey.keycode || hotkeys[i].modifiers != modifiers) continue;
            XEvent m; memset(&m, 0, sizeof m);
            m.xclient.type = ClientMessage; m.xclient.window = hotkeys[i].window; m.xclient.message_type = posted; m.xclient.format = 32;
            m.xclient.data.l[0] = hotkeys[i].window; m.xclient.data.l[1] = 0x0312; m.xclient.data.l[2] = hotkeys[i].id; m.xclient.data.l[3] = 0;
            XSendEvent(keys, hotkeys[i].window, False, NoEventMask, &m); XFlush(keys);
        }
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

/* Grabs the key with and without Num Lock and Caps Lock, which X counts as modifiers. */
static void grab(KeyCode code, unsigned int modifiers, int on) {
    unsigned int locks[] = { 0, Mod2Mask, LockMask, Mod2Mask | LockMask };
    for (int i = 0; i < 4; i++) {
        if (on) XGrabKey(keys, code, modifiers | locks[i], DefaultRootWindow(keys), False, GrabModeAsync, GrabModeAsync);
        else XUngrabKey(keys, code, modifiers | locks[i], DefaultRootWindow(keys));
    }
}

int RegisterHotKey(void *window, int id, unsigned int mods, unsigned int vk) {
    if (vk < 0x70 || vk > 0x87) return 0; /* the program binds function keys only */
    pthread_mutex_lock(&lock);
    int ok = 0;
    if (!keys) {
        XInitThreads();
        if ((keys = XOpenDisplay(NULL))) pthread_create(&listener, NULL, listen_keys, NULL);
    }
    int slot = -1;
    for (int i = 0; i < HOTKEYS; i++) {
        if (hotkeys[i].window == (Window)window && hotkeys[i].id == id) slot = -2; /* taken, as on Windows */
        else if (slot == -1 && !hotkeys[i].window) slot = i;
    }
    if (keys && slot >= 0) {
        unsigned int modifiers = (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0) | (mods & 4 ? ShiftMask : 0);
        KeyCode code = XKeysymToKeycode(keys, XK_F1 + (vk - 0x70));
        XErrorHandler old = XSetErrorHandler(on_error);
        refused = 0; grab(code, modifiers, 1); XSync(keys, False);
        /* Another client holds the key: give up all of it, so Fieldbook.Bind tries the next form. */
        if (refused) { grab(code, modifiers, 0); XSync(keys, False); }
        XSetErrorHandler(old);
        if (!refused) { hotkeys[slot].window = (Window)window; hotkeys[slot].id = id; hotkeys[slot].modifiers = modifiers; hotkeys[slot].code = code; ok = 1; }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int UnregisterHotKey(void *window, int id) {
    pthread_mutex_lock(&lock);
    int ok = 0;
    for (int i = 0; i < HOTKEYS; i++) {
        if (hotkeys[i].window != (Window)window || hotkeys[i].id != id) continue;
        grab(hotkeys[i].code, hotkeys[i].modifiers, 0); XSync(keys, False);
        hotkeys[i].window = 0; ok = 1;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
