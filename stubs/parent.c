/* Stand-in for the parent application: a native program, so that Mono reports its process name as the
   updater expects. It prints that it started; given an argument, it runs mono LFLiveUpdater.exe as its
   child and waits for it. */
#include <stdio.h>
#include <sys/wait.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    printf("parent started\n");
    fflush(stdout);
    if (argc < 2)
        return 0;
    if (fork() == 0)
    {
        execlp("mono", "mono", "LFLiveUpdater.exe", (char *)NULL);
        return 1;
    }
    wait(NULL);
    return 0;
}
