/* Stand-in for the native side that the module imports (the C++ runtime's new/delete, the C runtime's
   _invalid_parameter_noinfo and the Win32 interlocked and mutex calls), built for the 32-bit process as
   libNCNative.so. Only the functions that the module calls. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>

#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif

void *new(unsigned int size) { return malloc(size); }

void delete(void *pointer) { free(pointer); }

int WINAPI InterlockedIncrement(int *addend) { return __atomic_add_fetch(addend, 1, __ATOMIC_SEQ_CST); }

/* The C runtime's default handler ends the process. */
void _invalid_parameter_noinfo(void) {
    fputs("Invalid parameter passed to a C runtime function.\n", stderr);
    abort();
}

void *WINAPI CreateMutexW(void *attributes, int initialOwner, const void *name) {
    pthread_mutexattr_t kind;
    pthread_mutex_t *mutex = malloc(sizeof(pthread_mutex_t));
    pthread_mutexattr_init(&kind);
    pthread_mutexattr_settype(&kind, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(mutex, &kind);
    pthread_mutexattr_destroy(&kind);
    if (initialOwner) {
        pthread_mutex_lock(mutex);
    }
    return mutex;
}

unsigned int WINAPI WaitForSingleObject(void *handle, unsigned int milliseconds) {
    return pthread_mutex_lock(handle) == 0 ? 0u : 0xFFFFFFFFu;
}

int WINAPI ReleaseMutex(void *handle) { return pthread_mutex_unlock(handle) == 0; }
