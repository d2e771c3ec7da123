/*
 * Stand-in for the window-message functions of user32.dll that 015's User32Lib declares, for
 * Mono, which has no Windows window manager: libuser32.so. There are no windows of other processes
 * here, so FindWindow finds none; PostMessage and SendMessage keep what they are given in a queue,
 * which StandInTakeMessage hands out in order (the first false when it is empty).
 */
#include <pthread.h>
#include <stdint.h>

struct message { intptr_t hwnd; unsigned int msg; intptr_t wparam, lparam; };

static struct message queue[256];
static int head, count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int keep(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam)
{
    pthread_mutex_lock(&lock);
    queue[(head + count) % 256] = (struct message){ hwnd, msg, wparam, lparam };
    if (count < 256)
        count++;
    else
        head = (head + 1) % 256;
    pthread_mutex_unlock(&lock);
    return 1;
}

intptr_t FindWindow(const char *className, const char *windowName) { return 0; }

int PostMessage(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam) { return keep(hwnd, msg, wparam, lparam); }

int SendMessage(intptr_t hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam)
{
    keep(hwnd, msg, wparam, lparam);
    return 0;
}

int StandInTakeMessage(intptr_t *hwnd, unsigned int *msg, intptr_t *wparam, intptr_t *lparam)
{
    int taken = 0;
    pthread_mutex_lock(&lock);
    if (count > 0)
    {
        *hwnd = queue[head].hwnd;
        *msg = queue[head].msg;
        *wparam = queue[head].wparam;
        *lparam = queue[head].lparam;
        head = (head + 1) % 256;
        count--;
        taken = 1;
    }
    pthread_mutex_unlock(&lock);
    return taken;
}
