/* Stand-in for the Windows window manager calls in user32.dll, a host that isn't on Linux. They
 * do nothing and return what their callers expect: the SDL window stays where SDL puts it. */
void *SetWindowPos(void *hwnd, int after, int x, int y, int cx, int cy, int flags) { return (void *)1; }
int ReleaseCapture(void) { return 1; }
int SendMessage(void *hwnd, int msg, int wparam, int lparam) { return 0; }
