/* Stand-in for Windows' window API (user32.dll): the window functions that SettingsManager and
   ApplicationStateManager import. There is one window, handle 1; it keeps only its visibility. */
#include <stdint.h>

static int visible = 1;

uint32_t GetActiveWindow(void) { return 1; }
intptr_t FindWindow(const char *className, const char *windowName) { return 0; }
intptr_t LoadImage(intptr_t hinst, const char *name, uint32_t type, int cx, int cy, uint32_t load) { return 0; }
int SendMessage(intptr_t hwnd, int message, int wParam, intptr_t lParam) { return 0; }
int SetWindowText(intptr_t hwnd, const char *text) { return 1; }
int SetForegroundWindow(intptr_t hwnd) { return 1; }
int AllowSetForegroundWindow(int processId) { return 1; }
int ShowWindow(intptr_t hwnd, int cmdShow) { int was = visible; visible = cmdShow != 0; return was; }
int IsWindowVisible(intptr_t hwnd) { return visible; }
int MoveWindow(intptr_t hwnd, int x, int y, int w, int h, int repaint) { return 1; }
