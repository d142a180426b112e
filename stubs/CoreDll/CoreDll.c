/*
 * Stand-in for the handheld's system library CoreDll.dll, which only a Windows CE device has.
 * The build compiles it into the program's folder as libCoreDll.so, where Mono looks for
 * CoreDll.dll. SystemIdleTimerReset would restart the device's idle countdown; here it only
 * reports the call.
 */
#include <stdio.h>

void SystemIdleTimerReset(void)
{
    fprintf(stderr, "SystemIdleTimerReset\n");
    fflush(stderr);
}
