/* Stand-in for the Windows kernel32.dll calls the suite P/Invokes (not the real Windows API). */
#include <stdint.h>
int SetErrorMode(int m){static int old; int r=old; old=m; return r;}
#include <stdlib.h>
/* SetDllDirectoryW: keeps the directory added to the DLL search path (UTF-16, NULL or "" resets). */
static uint16_t *dll_directory;
int SetDllDirectoryW(const uint16_t *path){size_t n=0; while(path&&path[n]) n++; free(dll_directory); dll_directory=NULL; if(n){dll_directory=malloc((n+1)*2); for(size_t i=0;i<=n;i++) dll_directory[i]=path[i];} return 1;}
