// Replacement for Win32 (user32, gdi32, kernel32), written from this project's calls: GetDC, GetWindowDC, ReleaseDC, GetDeviceCaps, SetDllDirectory under Mono on X11.
/* Under Mono, System.Drawing treats an HDC as a libgdiplus GpGraphics pointer (Graphics.FromHdc passes it to
 * GdipCreateFromHDC), and Control.Handle is the control's X window. So a DC here is a GpGraphics: over the X window
 * when the handle names one, else over a 1x1 offscreen bitmap (drawing is lost, nothing fails). GetDeviceCaps answers
 * from the X display named by $DISPLAY. SetDllDirectory only records the path: the loader's path is fixed at start. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

#define HORZSIZE 4
#define VERTSIZE 6
#define HORZRES 8
#define VERTRES 10
#define LOGPIXELSX 88
#define LOGPIXELSY 90

#define PIXEL_FORMAT_32BPP_ARGB 0x26200A
#define GDIPLUS_NOT_INITIALIZED 18

typedef int (*CreateFromXDrawableFn)(Drawable, Display *, void **);
typedef int (*DeleteGraphicsFn)(void *);
typedef int (*CreateBitmapFromScan0Fn)(int, int, int, int, unsigned char *, void **);
typedef int (*GetImageGraphicsContextFn)(void *, void **);
typedef int (*DisposeImageFn)(void *);
typedef int (*StartupFn)(unsigned long *, const void *, void *);

/* GdiplusStartupInput and GdiplusStartupOutput. */
struct startup_input
{
    unsigned int version;
    void *debug_event_callback;
    int suppress_background_thread;
    int suppress_external_codecs;
};
struct startup_output
{
    void *hook;
    void *unhook;
};

static Display *display;
static int display_tried;
static void *gdiplus;
static CreateFromXDrawableFn create_from_xdrawable;
static DeleteGraphicsFn delete_graphics;
static CreateBitmapFromScan0Fn create_bitmap;
static GetImageGraphicsContextFn image_graphics;
static DisposeImageFn dispose_image;
static StartupFn startup;
static char dll_directory[4096];
static int x_error;

/* A DC handed out by GetDC/GetWindowDC, with the bitmap behind it when it is an offscreen one. */
struct dc
{
    void *graphics;
    void *bitmap;
    struct dc *next;
};
static struct dc *dcs;

static Display *open_display(void)
{
    if (!display_tried)
    {
        display_tried = 1;
        display = XOpenDisplay(NULL);
    }
    return display;
}

static int load_gdiplus(void)
{
    if (gdiplus == NULL)
    {
        gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_GLOBAL);
        if (gdiplus == NULL)
            return 0;
        create_from_xdrawable = (CreateFromXDrawableFn)dlsym(gdiplus, "GdipCreateFromXDrawable_linux");
        delete_graphics = (DeleteGraphicsFn)dlsym(gdiplus, "GdipDeleteGraphics");
        create_bitmap = (CreateBitmapFromScan0Fn)dlsym(gdiplus, "GdipCreateBitmapFromScan0");
        image_graphics = (GetImageGraphicsContextFn)dlsym(gdiplus, "GdipGetImageGraphicsContext");
        dispose_image = (DisposeImageFn)dlsym(gdiplus, "GdipDisposeImage");
        startup = (StartupFn)dlsym(gdiplus, "GdiplusStartup");
    }
    return delete_graphics != NULL && create_bitmap != NULL && image_graphics != NULL && dispose_image != NULL;
}

/* A 1x1 bitmap; GDI+ is started first when nothing in the process has started it yet. */
static int create_offscreen_bitmap(void **bitmap)
{
    int status = create_bitmap(1, 1, 0, PIXEL_FORMAT_32BPP_ARGB, NULL, bitmap);
    if (status == GDIPLUS_NOT_INITIALIZED && startup != NULL)
    {
        unsigned long token;
        struct startup_input input = { 1, NULL, 0, 0 };
        struct startup_output output;
        if (startup(&token, &input, &output) == 0)
            status = create_bitmap(1, 1, 0, PIXEL_FORMAT_32BPP_ARGB, NULL, bitmap);
    }
    return status == 0;
}

static int on_x_error(Display *d, XErrorEvent *e)
{
    (void)d;
    (void)e;
    x_error = 1;
    return 0;
}

/* Whether the handle is a window of the display; X errors are caught only while asking. */
static int is_window(Display *d, Window w)
{
    XWindowAttributes attributes;
    int (*previous)(Display *, XErrorEvent *);
    int ok;

    XSync(d, False);
    x_error = 0;
    previous = XSetErrorHandler(on_x_error);
    ok = XGetWindowAttributes(d, w, &attributes);
    XSync(d, False);
    XSetErrorHandler(previous);
    return ok && !x_error;
}

static void *create_dc(void *hwnd)
{
    Display *d = open_display();
    struct dc *dc;
    void *graphics = NULL;
    void *bitmap = NULL;

    if (!load_gdiplus())
        return NULL;
    if (d != NULL && create_from_xdrawable != NULL)
    {
        Window w = hwnd == NULL ? DefaultRootWindow(d) : (Window)(unsigned long)hwnd;
        if (is_window(d, w) && create_from_xdrawable(w, d, &graphics) != 0)
            graphics = NULL;
    }
    if (graphics == NULL)
    {
        if (!create_offscreen_bitmap(&bitmap))
            return NULL;
        if (image_graphics(bitmap, &graphics) != 0)
        {
            dispose_image(bitmap);
            return NULL;
        }
    }
    dc = malloc(sizeof(struct dc));
    if (dc == NULL)
    {
        delete_graphics(graphics);
        if (bitmap != NULL)
            dispose_image(bitmap);
        return NULL;
    }
    dc->graphics = graphics;
    dc->bitmap = bitmap;
    dc->next = dcs;
    dcs = dc;
    return graphics;
}

void *GetDC(void *hwnd)
{
    return create_dc(hwnd);
}

void *GetWindowDC(void *hwnd)
{
    return create_dc(hwnd);
}

int ReleaseDC(void *hwnd, void *hdc)
{
    struct dc **link;
    (void)hwnd;

    for (link = &dcs; *link != NULL; link = &(*link)->next)
    {
        struct dc *dc = *link;
        if (dc->graphics == hdc)
        {
            *link = dc->next;
            delete_graphics(dc->graphics);
            if (dc->bitmap != NULL)
                dispose_image(dc->bitmap);
            else if (display != NULL)
                XFlush(display);
            free(dc);
            return 1;
        }
    }
    return 0;
}

int GetDeviceCaps(void *hdc, int index)
{
    Display *d = open_display();
    int screen;
    /* Without a display: a 1024x768 screen at 96 dots per inch. */
    int width = 1024, height = 768, width_mm = 271, height_mm = 203;
    (void)hdc;

    if (d != NULL)
    {
        screen = DefaultScreen(d);
        width = DisplayWidth(d, screen);
        height = DisplayHeight(d, screen);
        width_mm = DisplayWidthMM(d, screen);
        height_mm = DisplayHeightMM(d, screen);
    }
    switch (index)
    {
    case HORZSIZE:
        return width_mm;
    case VERTSIZE:
        return height_mm;
    case HORZRES:
        return width;
    case VERTRES:
        return height;
    case LOGPIXELSX:
        return width_mm > 0 ? (int)(width * 25.4 / width_mm + 0.5) : 96;
    case LOGPIXELSY:
        return height_mm > 0 ? (int)(height * 25.4 / height_mm + 0.5) : 96;
    default:
        return 0;
    }
}

int SetDllDirectory(const char *path)
{
    if (path == NULL)
        dll_directory[0] = '\0';
    else
    {
        strncpy(dll_directory, path, sizeof(dll_directory) - 1);
        dll_directory[sizeof(dll_directory) - 1] = '\0';
    }
    return 1;
}
