/*
 * Stand-in for the Windows shell: the user32.dll, shell32.dll and mapi32.dll functions that
 * src/WinAPI.cs declares, for running the program under Mono on Linux. The build
 * (src/BackgroundSwitcher.csproj, target BuildWinShell) compiles this file with gcc and puts it
 * beside the program as libuser32.so, libshell32.so and libmapi32.so, the names Mono tries for
 * "user32.dll", "shell32.dll" and "mapi32.dll".
 *
 * It does the shell's part plainly and records what the program asked for, in $HOME/.winshell/:
 *   wallpaper.txt  the current wallpaper path (SystemParametersInfoW SPI_SETDESKWALLPAPER; empty
 *                  for "no wallpaper"), also printed to stderr as "winshell: wallpaper <path>"
 *   wallpaper.log  one line per SPI_SETDESKWALLPAPER call: "<time>\t<path>"
 *   tray.log       Shell_NotifyIconW: "<time>\t<add|modify|delete>\ttip\t<text>" and
 *                  "<time>\tmodify\tballoon\t<title>\t<text>\t<NIIF icon>"
 *   mail.log       MAPISendMail: "<time>\tsubject\t<text>", "<time>\tbody\t<text>",
 *                  "<time>\tattachment\t<path>" lines, then "<time>\tsent"
 * Texts are UTF-8 with newlines written as \n and tabs as spaces. Hot keys register, window
 * messages get ids, a running copy's hidden window is found and sent requests through X
 * (FindWindowW, SendMessageW), and the rest answers as Windows does with no shell running (0, FALSE,
 * NULL).
 *
 * Windows types: BOOL, UINT, DWORD and ULONG are 32 bits; handles, WPARAM and LPARAM are
 * pointer-sized; WCHAR strings arrive as UTF-16 (uint16_t, not wchar_t). The file I/O here must
 * not leave errno set (Mono's SetLastError reads it after the call), so errno is 0 on return.
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

typedef int32_t BOOL;
typedef uint32_t UINT;
typedef uint16_t WCHAR;

#define SPI_SETDESKWALLPAPER 0x0014
#define SPI_GETDESKWALLPAPER 0x0073
#define SPI_GETSCREENSAVERRUNNING 0x0072
#define NIF_TIP 0x04
#define NIF_INFO 0x10
#define MAPI_E_FAILURE 2

/* NOTIFYICONDATAW (Vista and later layout), as WinAPI.NOTIFYICONDATA marshals it. */
typedef struct
{
    uint32_t cbSize;
    void *hWnd;
    uint32_t uID;
    uint32_t uFlags;
    uint32_t uCallbackMessage;
    void *hIcon;
    WCHAR szTip[128];
    uint32_t dwState;
    uint32_t dwStateMask;
    WCHAR szInfo[256];
    uint32_t uTimeoutOrVersion;
    WCHAR szInfoTitle[64];
    uint32_t dwInfoFlags;
    uint32_t guidItem[4];
    void *hBalloonIcon;
} NOTIFYICONDATAW;

/* Simple MAPI (ANSI; Mono passes the strings as UTF-8). */
typedef struct
{
    uint32_t ulReserved;
    uint32_t flFlags;
    uint32_t nPosition;
    const char *lpszPathName;
    const char *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct
{
    uint32_t ulReserved;
    const char *lpszSubject;
    const char *lpszNoteText;
    const char *lpszMessageType;
    const char *lpszDateReceived;
    const char *lpszConversationID;
    uint32_t flFlags;
    void *lpOriginator;
    uint32_t nRecipCount;
    void *lpRecips;
    uint32_t nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

typedef struct
{
    int32_t x;
    int32_t y;
} POINT;

typedef struct
{
    uint32_t cbSize;
    uint32_t dwTime;
} LASTINPUTINFO;

/* ---- helpers ---- */

static uint32_t tick_count(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

/* The last input happened when the program started: nobody types on this machine. */
static uint32_t load_tick;

__attribute__((constructor)) static void winshell_load(void)
{
    load_tick = tick_count();
}

/* UTF-16 (at most max units, stops at 0) to UTF-8; the result is malloc'ed. */
static char *utf16_to_utf8(const WCHAR *s, size_t max)
{
    size_t n = 0, i, o = 0;
    char *out;
    if (s == NULL)
        return strdup("");
    while (n < max && s[n] != 0)
        n++;
    out = malloc(n * 3 + 1);
    for (i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        }
        if (c < 0x80)
            out[o++] = (char)c;
        else if (c < 0x800)
        {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

/* UTF-8 to UTF-16 into buf (size units, always terminated); returns the units written. */
static size_t utf8_to_utf16(const char *s, WCHAR *buf, size_t size)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t o = 0;
    while (*p && o + 1 < size)
    {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && (*p & 0xC0) == 0x80)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            if (o + 2 >= size)
                break;
            c -= 0x10000;
            buf[o++] = (WCHAR)(0xD800 + (c >> 10));
            buf[o++] = (WCHAR)(0xDC00 + (c & 0x3FF));
        }
        else
            buf[o++] = (WCHAR)c;
    }
    if (size > 0)
        buf[o] = 0;
    return o;
}

/* $HOME/.winshell/<name>, the folder made on first use. */
static void record_path(const char *name, char *path, size_t size)
{
    const char *home = getenv("HOME");
    snprintf(path, size, "%s/.winshell", home ? home : ".");
    mkdir(path, 0755);
    snprintf(path + strlen(path), size - strlen(path), "/%s", name);
}

/* Writes text to f with newlines as \n, carriage returns dropped and tabs as spaces. */
static void put_text(FILE *f, const char *text)
{
    for (; text && *text; text++)
    {
        if (*text == '\n')
            fputs("\\n", f);
        else if (*text == '\t')
            fputc(' ', f);
        else if (*text != '\r')
            fputc(*text, f);
    }
}

static void put_time(FILE *f)
{
    char stamp[32];
    time_t now = time(NULL);
    strftime(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%S", localtime(&now));
    fputs(stamp, f);
}

static FILE *open_record(const char *name, const char *mode)
{
    char path[4096];
    record_path(name, path, sizeof path);
    return fopen(path, mode);
}

/* ---- user32.dll: wallpaper and system parameters ---- */

BOOL SystemParametersInfoW(UINT action, UINT param, void *pv, UINT flags)
{
    BOOL result = 0;
    (void)flags;
    if (action == SPI_SETDESKWALLPAPER)
    {
        char *wallpaper = utf16_to_utf8((const WCHAR *)pv, 32768);
        FILE *f = open_record("wallpaper.txt", "w");
        if (f)
        {
            fputs(wallpaper, f);
            fputc('\n', f);
            fclose(f);
        }
        f = open_record("wallpaper.log", "a");
        if (f)
        {
            put_time(f);
            fputc('\t', f);
            put_text(f, wallpaper);
            fputc('\n', f);
            fclose(f);
        }
        fprintf(stderr, "winshell: wallpaper %s\n", wallpaper);
        free(wallpaper);
        result = 1;
    }
    else if (action == SPI_GETDESKWALLPAPER && pv != NULL)
    {
        char line[4096] = "";
        FILE *f = open_record("wallpaper.txt", "r");
        if (f)
        {
            if (fgets(line, sizeof line, f) == NULL)
                line[0] = 0;
            fclose(f);
        }
        line[strcspn(line, "\n")] = 0;
        utf8_to_utf16(line, (WCHAR *)pv, param);
        result = 1;
    }
    else if (action == SPI_GETSCREENSAVERRUNNING && pv != NULL)
    {
        *(BOOL *)pv = 0;
        result = 1;
    }
    errno = 0;
    return result;
}

/* ---- shell32.dll: the tray ---- */

BOOL Shell_NotifyIconW(uint32_t message, const NOTIFYICONDATAW *data)
{
    static const char *commands[] = {"add", "modify", "delete"};
    FILE *f;
    if (data == NULL || message > 2)
        return 0;
    f = open_record("tray.log", "a");
    if (f)
    {
        if (message == 2 || (data->uFlags & NIF_TIP))
        {
            char *tip = utf16_to_utf8(data->szTip, 128);
            put_time(f);
            fprintf(f, "\t%s\ttip\t", commands[message]);
            put_text(f, message == 2 ? "" : tip);
            fputc('\n', f);
            free(tip);
        }
        if (message != 2 && (data->uFlags & NIF_INFO))
        {
            char *title = utf16_to_utf8(data->szInfoTitle, 64);
            char *info = utf16_to_utf8(data->szInfo, 256);
            put_time(f);
            fprintf(f, "\t%s\tballoon\t", commands[message]);
            put_text(f, title);
            fputc('\t', f);
            put_text(f, info);
            fprintf(f, "\t%u\n", data->dwInfoFlags);
            free(title);
            free(info);
        }
        fclose(f);
    }
    errno = 0;
    return 1;
}

/* ---- mapi32.dll: sending a picture by mail ---- */

uint32_t MAPISendMail(void *session, void *ui_param, const MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    uint32_t i;
    FILE *f;
    (void)session;
    (void)ui_param;
    (void)flags;
    (void)reserved;
    if (message == NULL)
        return MAPI_E_FAILURE;
    f = open_record("mail.log", "a");
    if (f == NULL)
    {
        errno = 0;
        return MAPI_E_FAILURE;
    }
    put_time(f);
    fputs("\tsubject\t", f);
    put_text(f, message->lpszSubject);
    fputc('\n', f);
    put_time(f);
    fputs("\tbody\t", f);
    put_text(f, message->lpszNoteText);
    fputc('\n', f);
    for (i = 0; i < message->nFileCount && message->lpFiles != NULL; i++)
    {
        put_time(f);
        fputs("\tattachment\t", f);
        put_text(f, message->lpFiles[i].lpszPathName);
        fputc('\n', f);
    }
    put_time(f);
    fputs("\tsent\n", f);
    fclose(f);
    errno = 0;
    return 0;
}

/* ---- user32.dll: hot keys, messages, windows, input ---- */

BOOL RegisterHotKey(void *hwnd, int32_t id, UINT modifiers, UINT key)
{
    (void)hwnd;
    (void)id;
    (void)modifiers;
    (void)key;
    return 1;
}

BOOL UnregisterHotKey(void *hwnd, int32_t id)
{
    (void)hwnd;
    (void)id;
    return 1;
}

/* The same name always gets the same id, in the 0xC000-0xFFFF range Windows uses. */
UINT RegisterWindowMessageW(const WCHAR *name)
{
    static char *names[256];
    static int count;
    char *utf8;
    int i;
    if (name == NULL || name[0] == 0)
        return 0;
    utf8 = utf16_to_utf8(name, 4096);
    for (i = 0; i < count; i++)
    {
        if (strcmp(names[i], utf8) == 0)
        {
            free(utf8);
            return 0xC000 + i;
        }
    }
    if (count == 256)
    {
        free(utf8);
        return 0;
    }
    names[count] = utf8;
    return 0xC000 + count++;
}

BOOL MessageBeep(UINT type)
{
    (void)type;
    return 1;
}

BOOL GetCursorPos(POINT *p)
{
    if (p == NULL)
        return 0;
    p->x = 0;
    p->y = 0;
    return 1;
}

BOOL GetLastInputInfo(LASTINPUTINFO *info)
{
    if (info == NULL || info->cbSize != sizeof(LASTINPUTINFO))
        return 0;
    info->dwTime = load_tick;
    return 1;
}

/*
 * Another copy of the program finds the running one's hidden window by its title and sends it a request
 * (Program.cs, already_running_behaviour). Mono's windows are X windows, so FindWindowW looks for a
 * top-level X window with that name and returns its child, the window that Mono hands out as the form's
 * Handle; SendMessageW gives the message to that window as the X client message that Mono's own
 * PostMessage uses (type "_SWF_PostMessageAtom", data hwnd, msg, wparam, lparam), which Mono dispatches
 * to the form's WndProc. It does not wait for an answer and returns 0. libX11 is loaded when first
 * needed; without a display there is no window. Windows by class (the desktop's) are not there.
 */
static void *x11(const char *name)
{
    static void *lib;
    if (lib == NULL && (lib = dlopen("libX11.so.6", RTLD_LAZY)) == NULL)
        return NULL;
    return dlsym(lib, name);
}

void *FindWindowW(const WCHAR *class_name, const WCHAR *window_name)
{
    void *(*open)(const char *) = x11("XOpenDisplay");
    int (*tree)(void *, unsigned long, unsigned long *, unsigned long *, unsigned long **, unsigned int *) = x11("XQueryTree");
    int (*fetch)(void *, unsigned long, char **) = x11("XFetchName");
    int (*xfree)(void *) = x11("XFree");
    int (*close)(void *) = x11("XCloseDisplay");
    unsigned long root, parent, *top = NULL, *children = NULL, found = 0;
    unsigned int count = 0, n;
    char *title, *name;
    void *display;

    if (class_name != NULL || window_name == NULL || open == NULL || (display = open(NULL)) == NULL)
        return NULL;
    title = utf16_to_utf8(window_name, 256);
    if (tree(display, ((unsigned long (*)(void *))x11("XDefaultRootWindow"))(display), &root, &parent, &top, &count))
    {
        for (unsigned int i = 0; i < count && found == 0; i++)
        {
            if (fetch(display, top[i], &name) && name != NULL)
            {
                if (strcmp(name, title) == 0)
                    found = tree(display, top[i], &root, &parent, &children, &n) && n > 0 ? children[0] : top[i];
                xfree(name);
            }
        }
        if (children != NULL)
            xfree(children);
        if (top != NULL)
            xfree(top);
    }
    free(title);
    close(display);
    errno = 0;
    return (void *)found;
}

void *FindWindowExW(void *parent, void *child_after, const WCHAR *class_name, const WCHAR *window_name)
{
    (void)parent;
    (void)child_after;
    (void)class_name;
    (void)window_name;
    return NULL;
}

intptr_t SendMessageW(void *hwnd, UINT msg, uintptr_t wparam, intptr_t lparam)
{
    void *(*open)(const char *) = x11("XOpenDisplay");
    void *display;
    /* XClientMessageEvent in an XEvent-sized buffer: type, serial, send_event, display, window,
       message_type, format, data.l[5]. */
    struct { int type; unsigned long serial; int send_event; void *display; unsigned long window;
             unsigned long message_type; int format; long l[5]; long pad[12]; } event = { 0 };

    if (hwnd == NULL || open == NULL || (display = open(NULL)) == NULL)
        return 0;
    event.type = 33; /* ClientMessage */
    event.window = (unsigned long)hwnd;
    event.message_type = ((unsigned long (*)(void *, const char *, int))x11("XInternAtom"))(display, "_SWF_PostMessageAtom", 0);
    event.format = 32;
    event.l[0] = (long)hwnd;
    event.l[1] = msg;
    event.l[2] = (long)wparam;
    event.l[3] = lparam;
    ((int (*)(void *, unsigned long, int, long, void *))x11("XSendEvent"))(display, (unsigned long)hwnd, 0, 0, &event);
    ((int (*)(void *))x11("XCloseDisplay"))(display);
    errno = 0;
    return 0;
}

BOOL SetForegroundWindow(void *hwnd)
{
    (void)hwnd;
    return 0;
}

BOOL TrackPopupMenuEx(void *hmenu, UINT flags, int32_t x, int32_t y, void *hwnd, void *tpm)
{
    (void)hmenu;
    (void)flags;
    (void)x;
    (void)y;
    (void)hwnd;
    (void)tpm;
    return 0;
}

BOOL InvalidateRect(void *hwnd, const void *rect, BOOL erase)
{
    (void)hwnd;
    (void)rect;
    (void)erase;
    return 0;
}
