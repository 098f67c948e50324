/* Stand-in for kernel32's SetThreadExecutionState, which Mono cannot find off Windows.
   TeltaTor.exe.config maps kernel32.dll here. Like the real call, it keeps the thread's
   continuous flags and returns the previous ones; one-shot flags leave them as they are. */
#define ES_CONTINUOUS 0x80000000u

static __thread unsigned int state = ES_CONTINUOUS;

unsigned int SetThreadExecutionState(unsigned int flags)
{
    unsigned int previous = state;
    if (flags & ES_CONTINUOUS)
        state = flags;
    return previous;
}
