/* Stand-in for the Windows kernel32.dll calls the suite P/Invokes (not the real Windows API). */
#define _GNU_SOURCE
#include <stdint.h>
#include <sys/socket.h>
int SetErrorMode(int m){static int old; int r=old; old=m; return r;}

/* Mono's named pipes are Unix domain sockets and a pipe handle is the socket's descriptor:
   the server's process id is the peer's credentials on that socket. */
int GetNamedPipeServerProcessId(intptr_t pipe, uint32_t *serverProcessId)
{
    struct ucred cred;
    socklen_t len = sizeof cred;
    if (getsockopt((int)pipe, SOL_SOCKET, SO_PEERCRED, &cred, &len) != 0)
        return 0;
    *serverProcessId = (uint32_t)cred.pid;
    return 1;
}

#include <stdlib.h>
/* SetDllDirectoryW: keeps the directory added to the DLL search path (UTF-16, NULL or "" resets). */
static uint16_t *dll_directory;
int SetDllDirectoryW(const uint16_t *path){size_t n=0; while(path&&path[n]) n++; free(dll_directory); dll_directory=NULL; if(n){dll_directory=malloc((n+1)*2); for(size_t i=0;i<=n;i++) dll_directory[i]=path[i];} return 1;}
