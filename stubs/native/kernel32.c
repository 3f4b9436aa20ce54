/* Stand-in for kernel32.dll (DllImport "Kernel32" in ServerProtocolV2.cs): GetTickCount64,
   the milliseconds of a monotonic clock. */
#include <stdint.h>
#include <time.h>

int64_t GetTickCount64(void)
{
    struct timespec now;

    clock_gettime(CLOCK_MONOTONIC, &now);
    return (int64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000;
}
