/* Stand-in for user32.dll over the X server: the three entry points that OperatingOffice
   declares, FindWindow, GetWindowText and SendMessageA, on the top-level X windows (the root's
   children). A handle is an X window's id; strings are UTF-8, as Mono marshals them here.
   src/Classes.csproj builds it into libuser32.so; src/Classes.dll.config maps user32.dll to it. */
#include <string.h>
#include <time.h>
#include <X11/Xlib.h>

#define WM_CLOSE 0x0010

/* A window gone meanwhile must not end the process. */
static int IgnoreError(Display *display, XErrorEvent *error)
{
    return 0;
}

/* The window's title, _NET_WM_NAME or else WM_NAME, for XFree; NULL when it has none. */
static char *GetTitle(Display *display, Window window)
{
    Atom type;
    int format;
    unsigned long count, after;
    unsigned char *value = NULL;
    char *name = NULL;
    if (XGetWindowProperty(display, window, XInternAtom(display, "_NET_WM_NAME", False), 0, 1024, False,
                           XInternAtom(display, "UTF8_STRING", False), &type, &format, &count, &after,
                           &value) == Success && value != NULL)
        return (char *)value;
    XFetchName(display, window, &name);
    return name;
}

Window FindWindow(const char *className, const char *windowName)
{
    Window found = 0, root, parent, *children = NULL;
    unsigned int count = 0, i;
    Display *display = XOpenDisplay(NULL);
    XErrorHandler previous;
    if (display == NULL)
        return 0;
    previous = XSetErrorHandler(IgnoreError);
    if (windowName != NULL && XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count))
    {
        for (i = 0; i < count && found == 0; i++)
        {
            char *title = GetTitle(display, children[i]);
            if (title != NULL && strcmp(title, windowName) == 0)
                found = children[i];
            if (title != NULL)
                XFree(title);
        }
        if (children != NULL)
            XFree(children);
    }
    XCloseDisplay(display);
    XSetErrorHandler(previous);
    return found;
}

int GetWindowText(Window window, char *text, int maxCount)
{
    int length = 0;
    Display *display = XOpenDisplay(NULL);
    XErrorHandler previous = XSetErrorHandler(IgnoreError);
    char *title = display != NULL ? GetTitle(display, window) : NULL;
    if (maxCount > 0)
    {
        if (title != NULL)
        {
            length = strlen(title) < (size_t)maxCount ? (int)strlen(title) : maxCount - 1;
            memcpy(text, title, length);
        }
        text[length] = 0;
    }
    if (title != NULL)
        XFree(title);
    if (display != NULL)
        XCloseDisplay(display);
    XSetErrorHandler(previous);
    return length;
}

/* WM_CLOSE asks the window to close as X asks, and returns once it is gone, or after 5 s. */
int SendMessageA(Window window, int message, int wParam, int lParam)
{
    XEvent event;
    XWindowAttributes attributes;
    struct timespec pause = { 0, 50000000 };
    int i;
    Display *display = message == WM_CLOSE ? XOpenDisplay(NULL) : NULL;
    XErrorHandler previous;
    if (display == NULL)
        return 0;
    previous = XSetErrorHandler(IgnoreError);
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = window;
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, window, False, NoEventMask, &event);
    for (i = 0; i < 100 && XGetWindowAttributes(display, window, &attributes); i++)
        nanosleep(&pause, NULL);
    XCloseDisplay(display);
    XSetErrorHandler(previous);
    return 0;
}
