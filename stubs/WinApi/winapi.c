/*
 * Stand-in for the Windows calls (user32, kernel32, shell32) that the program's WinAPI and
 * DPIAwareAPI classes declare, for running under Mono on a machine without Windows. Mono maps
 * the DLL names to this library through <dllmap> in the assembly's .config file.
 * PostMessage really delivers the message to the window through Mono's Windows Forms driver;
 * the mutexes, window messages and SetWindowLong values are known to this process only; the rest
 * are plain answers.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/image.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>
#include <mono/metadata/appdomain.h>

typedef uint16_t wchar16;

#define MAX_NAMES 256
static wchar16 *mutex_names[MAX_NAMES];
static wchar16 *message_names[MAX_NAMES];

static size_t wlen(const wchar16 *s) { size_t n = 0; while (s[n]) n++; return n; }

static wchar16 *wdup(const wchar16 *s)
{
	size_t n = wlen(s) + 1;
	wchar16 *d = malloc(n * sizeof(wchar16));
	memcpy(d, s, n * sizeof(wchar16));
	return d;
}

static int wequal(const wchar16 *a, const wchar16 *b)
{
	size_t n = wlen(a);
	return n == wlen(b) && memcmp(a, b, n * sizeof(wchar16)) == 0;
}

static int find_name(wchar16 **table, const wchar16 *name)
{
	for (int i = 0; i < MAX_NAMES; i++)
		if (table[i] && wequal(table[i], name)) return i;
	return -1;
}

static int add_name(wchar16 **table, const wchar16 *name)
{
	for (int i = 0; i < MAX_NAMES; i++)
		if (!table[i]) { table[i] = wdup(name); return i; }
	return -1;
}

/* kernel32: a mutex handle is its slot number plus one. */
intptr_t CreateMutexW(void *attributes, int initialOwner, const wchar16 *name)
{
	int i = name ? find_name(mutex_names, name) : -1;
	if (i < 0 && name) i = add_name(mutex_names, name);
	return i < 0 ? 0 : i + 1;
}

intptr_t OpenMutexW(uint32_t access, int inherit, const wchar16 *name)
{
	int i = name ? find_name(mutex_names, name) : -1;
	return i < 0 ? 0 : i + 1;
}

int CloseHandle(intptr_t handle)
{
	if (handle > 0 && handle <= MAX_NAMES && mutex_names[handle - 1]) {
		free(mutex_names[handle - 1]);
		mutex_names[handle - 1] = NULL;
	}
	return 1;
}

/* user32: message numbers from 0xC000, one per name. */
uint32_t RegisterWindowMessageW(const wchar16 *name)
{
	int i = find_name(message_names, name);
	if (i < 0) i = add_name(message_names, name);
	return 0xC000 + (uint32_t)i;
}

/* No other process can be reached: the broadcast has no receivers. */
int BroadcastSystemMessage(uint32_t flags, uint32_t *recipients, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	return 1;
}

int PostMessage(intptr_t hwnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
	MonoDomain *domain = mono_domain_get();
	if (!domain) domain = mono_get_root_domain();
	mono_thread_attach(domain);
	MonoImage *image = mono_image_loaded("System.Windows.Forms");
	if (!image) return 0;
	MonoClass *xplat = mono_class_from_name(image, "System.Windows.Forms", "XplatUI");
	if (!xplat) return 0;
	MonoMethod *post = mono_class_get_method_from_name(xplat, "PostMessage", 4);
	if (!post) return 0;
	void *args[4] = { &hwnd, &msg, &wParam, &lParam };
	MonoObject *exc = NULL;
	MonoObject *result = mono_runtime_invoke(post, NULL, args, &exc);
	if (exc || !result) return 0;
	return *(uint8_t *)mono_object_unbox(result);
}

int EnableWindow(intptr_t hwnd, int enable) { return 0; }

/* No window of this process is Windows' active one. */
intptr_t GetActiveWindow(void) { return 0; }
int SetWindowPos(intptr_t hwnd, intptr_t insertAfter, int x, int y, int cx, int cy, uint32_t flags) { return 1; }
int IsWindowUnicode(intptr_t hwnd) { return 1; }

/* SetWindowLong: the values set are kept per window and index, and the previous one returned. */
#define MAX_LONGS 256
static struct { intptr_t hwnd; int index; intptr_t value; } window_longs[MAX_LONGS];

static intptr_t set_window_long(intptr_t hwnd, int index, intptr_t value)
{
	int free_slot = -1;
	for (int i = 0; i < MAX_LONGS; i++) {
		if (window_longs[i].hwnd == hwnd && window_longs[i].index == index && hwnd) {
			intptr_t old = window_longs[i].value;
			window_longs[i].value = value;
			return old;
		}
		if (!window_longs[i].hwnd && free_slot < 0) free_slot = i;
	}
	if (free_slot >= 0 && hwnd) {
		window_longs[free_slot].hwnd = hwnd;
		window_longs[free_slot].index = index;
		window_longs[free_slot].value = value;
	}
	return 0;
}

int32_t SetWindowLongW(intptr_t hwnd, int index, int32_t value) { return (int32_t)set_window_long(hwnd, index, value); }
int32_t SetWindowLongA(intptr_t hwnd, int index, int32_t value) { return (int32_t)set_window_long(hwnd, index, value); }
intptr_t SetWindowLongPtrW(intptr_t hwnd, int index, intptr_t value) { return set_window_long(hwnd, index, value); }
intptr_t SetWindowLongPtrA(intptr_t hwnd, int index, intptr_t value) { return set_window_long(hwnd, index, value); }
intptr_t LoadCursorW(intptr_t instance, intptr_t name) { return 0; }
intptr_t LoadCursor(intptr_t instance, intptr_t name) { return 0; }
int DestroyIcon(intptr_t icon) { return 1; }
int GetCursorPos(int32_t *point) { point[0] = 0; point[1] = 0; return 1; }

/* One screen at 96 DPI. */
int GetDpiForSystem(void) { return 96; }
int GetDpiForWindow(intptr_t hwnd) { return 96; }

static intptr_t thread_dpi_context = -1;
intptr_t GetWindowDpiAwarenessContext(intptr_t hwnd) { return -1; }
intptr_t GetThreadDpiAwarenessContext(void) { return thread_dpi_context; }
intptr_t SetThreadDpiAwarenessContext(intptr_t context)
{
	intptr_t old = thread_dpi_context;
	thread_dpi_context = context;
	return old;
}

/* shell32: no icons to extract. */
uint32_t ExtractIconExW(const wchar16 *file, int index, intptr_t *large, intptr_t *small, uint32_t count) { return 0; }
