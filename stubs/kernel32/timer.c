/* Stand-in for Windows' Kernel32 high resolution timer: the two calls TimerUtility imports,
   answered from the monotonic clock in nanoseconds. Built by GraphicsDX.csproj into
   libkernel32.so and mapped from "Kernel32.dll" by IxneBex.GraphicsDX.dll.config. */
#include <time.h>

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(long long *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}
