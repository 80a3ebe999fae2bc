/*
 * A plain stand-in for the sound device: the waveOut calls of Windows' winmm that NAudio's
 * WaveOut makes, each of which succeeds. Nothing is played. Built to libwinmm.so beside each
 * program's exe for Mono on Linux.
 */
#include <stdint.h>

typedef void *HWAVEOUT;

uint32_t waveOutGetNumDevs(void) { return 1; }

uint32_t waveOutOpen(HWAVEOUT *handle, uintptr_t device, void *format, uintptr_t callback,
                     uintptr_t instance, uint32_t flags)
{
    *handle = (HWAVEOUT)1;
    return 0;
}

uint32_t waveOutPrepareHeader(HWAVEOUT h, void *header, int size) { return 0; }
uint32_t waveOutUnprepareHeader(HWAVEOUT h, void *header, int size) { return 0; }
uint32_t waveOutWrite(HWAVEOUT h, void *header, int size) { return 0; }
uint32_t waveOutPause(HWAVEOUT h) { return 0; }
uint32_t waveOutRestart(HWAVEOUT h) { return 0; }
uint32_t waveOutReset(HWAVEOUT h) { return 0; }
uint32_t waveOutClose(HWAVEOUT h) { return 0; }
