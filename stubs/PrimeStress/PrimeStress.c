/*
 * Plain stand-in for PrimeStress.dll, the outside native torture-test library that
 * Jalrerel.Libraries.PrimeStress loads (the original wraps another program's torture test, which
 * is not rebuilt here). It has the four exports the managed side calls, with its signatures and
 * calling convention (stdcall; the output callback hands a BSTR that the managed side frees).
 * Each worker runs a real checked computation until stopped: it counts the primes below two
 * million with a sieve and checks the count against the known 148933. A wrong count is a
 * calculation error: the worker reports it and stops, which the stress test shows as FAILED.
 */
#include <windows.h>
#include <oleauto.h>
#include <stdio.h>
#include <stdlib.h>

typedef void (__stdcall *OutputCallback)(int threadNum, BSTR output);

#define LIMIT 2000000
#define PRIMES_BELOW_LIMIT 148933
/* A pass takes some 13 ms: a worker reports about once a second. */
#define PASSES_PER_REPORT 80

static OutputCallback output;
static volatile LONG stopRequested;
static volatile LONG workersActive;

static void report(int worker, const char *text)
{
    WCHAR wide[256];
    if (output == NULL)
        return;
    MultiByteToWideChar(CP_ACP, 0, text, -1, wide, 256);
    output(worker, SysAllocString(wide));
}

/* Counts the primes below LIMIT; -1 when stopped part way. */
static long countPrimes(unsigned char *composite)
{
    long i, j, count = 0;
    memset(composite, 0, LIMIT);
    for (i = 2; i < LIMIT; i++) {
        if ((i & 0xFFF) == 0 && stopRequested)
            return -1;
        if (composite[i])
            continue;
        count++;
        for (j = i * 2; j < LIMIT; j += i)
            composite[j] = 1;
    }
    return count;
}

static DWORD WINAPI worker(LPVOID param)
{
    int number = (int)(INT_PTR)param;
    char text[200];
    long pass, count;
    unsigned char *composite = (unsigned char *)malloc(LIMIT);

    sprintf(text, "Worker %d started: counting the primes below %d.\r\n", number, LIMIT);
    report(number, text);
    for (pass = 1; composite != NULL && !stopRequested; pass++) {
        count = countPrimes(composite);
        if (count < 0)
            break;
        if (count != PRIMES_BELOW_LIMIT) {
            sprintf(text, "FATAL ERROR: pass %ld counted %ld primes, expected %d. Hardware failure detected.\r\n",
                pass, count, PRIMES_BELOW_LIMIT);
            report(number, text);
            break;
        }
        if (pass % PASSES_PER_REPORT != 0)
            continue;
        sprintf(text, "Pass %ld completed, %ld primes, no errors.\r\n", pass, count);
        report(number, text);
    }
    free(composite);
    sprintf(text, "Worker %d stopped.\r\n", number);
    report(number, text);
    InterlockedDecrement(&workersActive);
    return 0;
}

__declspec(dllexport) void __stdcall setOutputDelegate(OutputCallback callback)
{
    output = callback;
}

/* Starts numWorkers workers and returns how many started. */
__declspec(dllexport) int __stdcall primeTortureTest(int numWorkers)
{
    int i, started = 0;
    stopRequested = 0;
    for (i = 0; i < numWorkers; i++) {
        HANDLE thread;
        InterlockedIncrement(&workersActive);
        thread = CreateThread(NULL, 0, worker, (LPVOID)(INT_PTR)(i + 1), 0, NULL);
        if (thread == NULL) {
            InterlockedDecrement(&workersActive);
            continue;
        }
        CloseHandle(thread);
        started++;
    }
    return started;
}

__declspec(dllexport) void __stdcall stopTortureTest(void)
{
    stopRequested = 1;
}

__declspec(dllexport) int __stdcall workerThreadsActive(void)
{
    return (int)workersActive;
}
