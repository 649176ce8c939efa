/*
 * Stand-in for the Windows API entry points (kernel32, user32, gdi32) that the viewer calls
 * through P/Invoke, for Mono on Linux/X11. Viewer.exe.config maps each of these entries here
 * with a <dllmap>/<dllentry>. Built with:
 *   gcc -shared -fPIC -o libwinapi.so winapi.c -lX11
 * The clock counts real time (CLOCK_MONOTONIC); screen queries ask the X display named by
 * $DISPLAY, the one the Windows Forms of Mono draw on.
 */
#include <stdint.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlibint.h>
#include <X11/extensions/XResproto.h>

static Display *display;

static Display *Open(void)
{
	if (display == NULL) {
		display = XOpenDisplay(NULL);
	}
	return display;
}

/* kernel32: a counter of nanoseconds; BOOL is a 32-bit int. */
int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000LL;
	return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;
	if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0) {
		return 0;
	}
	*count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
	return 1;
}

/* user32: the desktop is the root window of the default screen; 0 with no display. */
void *GetDesktopWindow(void)
{
	Display *dpy = Open();
	return dpy == NULL ? NULL : (void *)(uintptr_t)DefaultRootWindow(dpy);
}

/* A "device context" is the drawable itself; GetDC(NULL) is the whole screen. */
void *GetDC(void *hwnd)
{
	return hwnd != NULL ? hwnd : GetDesktopWindow();
}

/* No window messages here: WM_SETREDRAW and the like are ignored. */
intptr_t SendMessage(void *hwnd, unsigned int msg, uintptr_t wParam, intptr_t lParam)
{
	return 0;
}

/* Reads the rest of a reply (length in 4-byte units) into a new buffer. */
static CARD32 *ReadRest(Display *dpy, CARD32 length)
{
	CARD32 *data = malloc(length * 4 + 4);
	if (data != NULL) {
		_XRead(dpy, (char *)data, length * 4);
	}
	else {
		_XEatData(dpy, length * 4);
	}
	return data;
}

/* Windows of the X client whose ids start at base (X-Resource QueryClientResources). */
static unsigned int ClientWindows(Display *dpy, int opcode, CARD32 base, Atom window)
{
	xXResQueryClientResourcesReq *req;
	xXResQueryClientResourcesReply rep;
	CARD32 *types, i, count = 0;
	LockDisplay(dpy);
	GetReq(XResQueryClientResources, req);
	req->reqType = opcode;
	req->XResReqType = X_XResQueryClientResources;
	req->xid = base;
	if (_XReply(dpy, (xReply *)&rep, 0, xFalse) && (types = ReadRest(dpy, rep.length)) != NULL) {
		for (i = 0; i < rep.num_types; i++) {
			count += types[2 * i] == window ? types[2 * i + 1] : 0;
		}
		free(types);
	}
	UnlockDisplay(dpy);
	SyncHandle();
	return count;
}

/*
 * The USER objects of the process are its X windows: those of every X client that the X server
 * finds run by this process id (X-Resource QueryClientIds). hProcess and uiFlags are not looked
 * at. 0 with no display or no X-Resource extension.
 */
unsigned int GetGuiResources(void *hProcess, unsigned int uiFlags)
{
	Display *dpy = Open();
	int opcode, event, error;
	xXResQueryClientIdsReq *req;
	xXResQueryClientIdsReply rep;
	long spec[2] = { 0, X_XResLocalClientPIDMask };	/* any client; its pid. Data32 takes longs. */
	CARD32 *ids = NULL, *id, i, bases[64], n = 0, count = 0;
	Atom window;
	if (dpy == NULL || !XQueryExtension(dpy, XRES_NAME, &opcode, &event, &error)) {
		return 0;
	}
	window = XInternAtom(dpy, "WINDOW", False);
	LockDisplay(dpy);
	GetReq(XResQueryClientIds, req);
	req->reqType = opcode;
	req->XResReqType = X_XResQueryClientIds;
	req->numSpecs = 1;
	req->length += sz_xXResClientIdSpec / 4;
	Data32(dpy, spec, sz_xXResClientIdSpec);
	if (_XReply(dpy, (xReply *)&rep, 0, xFalse) && (ids = ReadRest(dpy, rep.length)) != NULL) {
		/* Each id: client, mask, length, then length bytes of value (here the pid). */
		for (i = 0, id = ids; i < rep.numIds; i++, id += 3 + id[2] / 4) {
			if (id[2] == 4 && id[3] == (CARD32)getpid() && n < 64) {
				bases[n++] = id[0];
			}
		}
		free(ids);
	}
	UnlockDisplay(dpy);
	SyncHandle();
	for (i = 0; i < n; i++) {
		count += ClientWindows(dpy, opcode, bases[i], window);
	}
	return count;
}

/* gdi32: sizes of the default screen, in pixels (HORZRES, VERTRES) and millimetres. */
int GetDeviceCaps(void *hdc, int index)
{
	Display *dpy = Open();
	int s;
	if (dpy == NULL) {
		return 0;
	}
	s = DefaultScreen(dpy);
	switch (index) {
	case 4:  return DisplayWidthMM(dpy, s);   /* HORZSIZE */
	case 6:  return DisplayHeightMM(dpy, s);  /* VERTSIZE */
	case 8:  return DisplayWidth(dpy, s);     /* HORZRES */
	case 10: return DisplayHeight(dpy, s);    /* VERTRES */
	default: return 0;
	}
}
