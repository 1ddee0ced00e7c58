/*
 * Stand-in for Windows' User32.dll (GetLastInputInfo only), built to libUser32.so beside the program.
 * The last keyboard or mouse input is taken as the last access time of the file that the
 * environment variable BIMS_INPUT names, or else of the terminal on standard input.
 * dwTime is in Environment.TickCount's time base (CLOCK_MONOTONIC in ms).
 */
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef struct
{
    unsigned int cbSize;
    unsigned int dwTime;
} LASTINPUTINFO;

static long long ms(struct timespec t)
{
    return (long long)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

int GetLastInputInfo(LASTINPUTINFO *plii)
{
    struct stat st;
    struct timespec now, since_boot;
    const char *path = getenv("BIMS_INPUT");

    if (!(path && stat(path, &st) == 0) && !(isatty(STDIN_FILENO) && fstat(STDIN_FILENO, &st) == 0))
        return 0;
    clock_gettime(CLOCK_REALTIME, &now);
    clock_gettime(CLOCK_MONOTONIC, &since_boot);
    plii->dwTime = (unsigned int)(ms(since_boot) - (ms(now) - ms(st.st_atim)));
    return 1;
}
