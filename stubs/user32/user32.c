/*
 * Stand-in for the part of Windows (user32, kernel32) that the editor's thread hooks call
 * (NetLibrary/Meldevio/NativeMethods.cs): SetWindowsHookEx, UnhookWindowsHookEx,
 * CallNextHookEx, GetKeyState and GetCurrentThreadId. Windows itself is not rebuilt: the hooks
 * are only kept, and two more exports play the mouse and the keyboard to them.
 *
 * Mono finds it as libuser32.so on LD_LIBRARY_PATH; kernel32's GetCurrentThreadId resolves only
 * when the library is loaded with LD_PRELOAD too.
 *
 *   gcc -shared -fPIC -o stubs/user32/libuser32.so stubs/user32/user32.c -lpthread
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define WH_MOUSE 7
#define WM_LBUTTONDOWN 0x0201
#define WM_LBUTTONUP 0x0202
#define VK_LBUTTON 0x01
#define MAX_HOOKS 256

typedef intptr_t (*HookProc)(int nCode, uintptr_t wParam, intptr_t lParam);

/* Laid out as MouseHookStruct in NetLibrary/Meldevio/MouseHookStruct.cs. */
typedef struct {
	int32_t x;
	int32_t y;
	void *hwnd;
	uint32_t wHitTestCode;
	uintptr_t dwExtraInfo;
} MouseHookStruct;

typedef struct {
	intptr_t handle;
	int type;
	HookProc proc;
} Hook;

static Hook hooks[MAX_HOOKS];
static int hookCount;
static intptr_t lastHandle;
static unsigned char keysDown[256];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Keeps the procedure and returns a new handle, or 0 when no more hooks fit. */
void *SetWindowsHookEx(int idHook, HookProc lpfn, void *hMod, uint32_t dwThreadId)
{
	intptr_t handle = 0;
	pthread_mutex_lock(&lock);
	if (hookCount < MAX_HOOKS) {
		handle = ++lastHandle;
		hooks[hookCount].handle = handle;
		hooks[hookCount].type = idHook;
		hooks[hookCount].proc = lpfn;
		hookCount++;
	}
	pthread_mutex_unlock(&lock);
	return (void *)handle;
}

/* Removes that hook only; returns 0 when there is no such hook. */
int UnhookWindowsHookEx(void *hHook)
{
	int found = 0;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < hookCount; i++) {
		if (hooks[i].handle == (intptr_t)hHook) {
			memmove(&hooks[i], &hooks[i + 1], (hookCount - i - 1) * sizeof(Hook));
			hookCount--;
			found = 1;
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	return found;
}

void *CallNextHookEx(void *hhk, int nCode, uintptr_t wParam, intptr_t lParam)
{
	return 0;
}

/* Bit 15 is set while the stand-in holds the key or button down. */
uint16_t GetKeyState(int nVirtKey)
{
	return keysDown[nVirtKey & 0xFF] ? 0x8000 : 0;
}

uint32_t GetCurrentThreadId(void)
{
	return 1;
}

/* Presses (down nonzero) or releases a key or button by its virtual-key code. */
void PlayKey(int virtualKey, int down)
{
	keysDown[virtualKey & 0xFF] = down != 0;
}

/*
 * Sends a mouse message at a screen point, for the given window, to every WH_MOUSE hook, newest
 * first. WM_LBUTTONDOWN holds the left button down and WM_LBUTTONUP lets it go.
 */
void PlayMouse(int message, int x, int y, void *hwnd)
{
	Hook called[MAX_HOOKS];
	int count = 0;
	MouseHookStruct data = { x, y, hwnd, 0, 0 };

	if (message == WM_LBUTTONDOWN)
		PlayKey(VK_LBUTTON, 1);
	else if (message == WM_LBUTTONUP)
		PlayKey(VK_LBUTTON, 0);

	pthread_mutex_lock(&lock);
	for (int i = hookCount - 1; i >= 0; i--)
		if (hooks[i].type == WH_MOUSE)
			called[count++] = hooks[i];
	pthread_mutex_unlock(&lock);

	for (int i = 0; i < count; i++)
		called[i].proc(0, (uintptr_t)message, (intptr_t)&data);
}
