/* Stand-in for user32.dll (DllImport "User32.Dll" in Program.cs, MainForm.cs, LoginForm.cs and
   "user32.dll" in LoginForm.cs).
   A window of this process is a Mono WinForms handle: messages to it go to Mono's own queue
   through System.Windows.Forms.XplatUI.PostMessage, called with the Mono embedding API.
   FindWindowW finds another program's top-level X11 window by name; WM_CLOSE (0x10) to such a
   window is sent as the WM_DELETE_WINDOW ClientMessage, which Mono turns into WM_CLOSE there. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include "wide.h"

#define WM_CLOSE 0x10

static void *forms_call(const char *cls, const char *method, int argc, void **args)
{
    void *(*image_loaded)(const char *) = dlsym(RTLD_DEFAULT, "mono_image_loaded");
    void *(*class_from_name)(void *, const char *, const char *) = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    void *(*method_from_name)(void *, const char *, int) = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *(*runtime_invoke)(void *, void *, void **, void **) = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    void *image;
    void *klass;
    void *exc = NULL;

    /* Before System.Windows.Forms is loaded this process has no windows. */
    if (image_loaded == NULL || (image = image_loaded("System.Windows.Forms")) == NULL)
        return NULL;
    klass = class_from_name(image, "System.Windows.Forms", cls);
    return runtime_invoke(method_from_name(klass, method, argc), NULL, args, &exc);
}

/* Mono's handles are X11 window ids too; Hwnd.ObjectFromWindow knows only this process's. */
static int own_window(uintptr_t hwnd)
{
    void *args[1] = { &hwnd };

    return forms_call("Hwnd", "ObjectFromWindow", 1, args) != NULL;
}

static int ignore_error(Display *display, XErrorEvent *error)
{
    return 0;
}

static int close_other(uintptr_t hwnd)
{
    Display *display = XOpenDisplay(NULL);
    int (*old)(Display *, XErrorEvent *);
    XEvent ev;

    if (display == NULL)
        return 0;
    memset(&ev, 0, sizeof(ev));
    ev.xclient.type = ClientMessage;
    ev.xclient.window = hwnd;
    ev.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    ev.xclient.data.l[1] = CurrentTime;
    old = XSetErrorHandler(ignore_error);
    XSendEvent(display, hwnd, False, NoEventMask, &ev);
    XSync(display, False);
    XSetErrorHandler(old);
    XCloseDisplay(display);
    return 1;
}

static int message(uintptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    int32_t m = msg;
    void *args[4] = { &hwnd, &m, &wparam, &lparam };
    char *(*unbox)(void *) = dlsym(RTLD_DEFAULT, "mono_object_unbox");
    void *result;

    if (own_window(hwnd))
    {
        result = forms_call("XplatUI", "PostMessage", 4, args);
        return result != NULL && *unbox(result);
    }
    if (msg == WM_CLOSE)
        return close_other(hwnd);
    return 0;
}

int PostMessageW(uintptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return message(hwnd, msg, wparam, lparam);
}

intptr_t SendMessageW(uintptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return message(hwnd, msg, wparam, lparam);
}

static int has_name(Display *display, Window w, const char *name)
{
    Atom type;
    int format;
    unsigned long count, after;
    unsigned char *value = NULL;
    char *old_name = NULL;
    int same = 0;

    if (XGetWindowProperty(display, w, XInternAtom(display, "_NET_WM_NAME", False), 0, 1024, False,
            AnyPropertyType, &type, &format, &count, &after, &value) == Success && value != NULL)
        same = strcmp((char *)value, name) == 0;
    else if (XFetchName(display, w, &old_name) && old_name != NULL)
        same = strcmp(old_name, name) == 0;
    XFree(value);
    XFree(old_name);
    return same;
}

/* Window managers reparent top-level windows into frames, so the search goes down the tree. */
static Window find_named(Display *display, Window parent, const char *name)
{
    Window root, up, *children = NULL, found = 0;
    unsigned int count, i;

    if (XQueryTree(display, parent, &root, &up, &children, &count) == 0)
        return 0;
    for (i = 0; i < count && found == 0; i++)
    {
        if (has_name(display, children[i], name) && !own_window(children[i]))
            found = children[i];
        else
            found = find_named(display, children[i], name);
    }
    XFree(children);
    return found;
}

/* The callers pass no class name; the window is found by its title alone. */
intptr_t FindWindowW(const uint16_t *class_name, const uint16_t *window_name)
{
    Display *display = XOpenDisplay(NULL);
    int (*old)(Display *, XErrorEvent *);
    char name[1024];
    Window found;

    if (display == NULL)
        return 0;
    wide_to_utf8(window_name, name, sizeof(name));
    old = XSetErrorHandler(ignore_error);
    found = find_named(display, DefaultRootWindow(display), name);
    XSetErrorHandler(old);
    XCloseDisplay(display);
    return found;
}

int SetProcessDPIAware(void)
{
    return 1;
}

/* No icons are handed out: the callers then keep their default icon. */
intptr_t GetClassLongPtrW(intptr_t hwnd, int index)
{
    return 0;
}

intptr_t SendMessageTimeoutW(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam, int flags, int timeout, intptr_t *result)
{
    return 0;
}
