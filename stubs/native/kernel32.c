/* Stand-in for the Windows kernel32.dll calls the suite P/Invokes (not the real Windows API). */
#include <stdint.h>
int SetErrorMode(int m){static int old; int r=old; old=m; return r;}
