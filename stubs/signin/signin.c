/* Stand-in for Windows's sign-in service (advapi32 and kernel32), which this machine lacks.
   It exports the four functions NewImgItem.SharedTool imports, with the same parameters, and each
   accepts: the log-on gives a token, impersonating, reverting and closing succeed. No account is
   checked and nothing is signed in; the share is a folder on this machine. The build compiles it
   with the machine's C compiler into advapi32.dll, Advapi32.DLL and kernel32.dll. */
#include <stdint.h>

int LogonUser(const void *user, const void *domain, const void *password, int logonType, int logonProvider, intptr_t *token)
{
    *token = 1;
    return 1;
}

int ImpersonateLoggedOnUser(intptr_t token)
{
    return 1;
}

int RevertToSelf(void)
{
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}
