/*
 * Stand-in for Windows' wininet.dll under Mono: only InternetGetConnectedState, which
 * InternetCS.IsConnectedToInternet calls. Built with gcc into libwininet.so beside
 * ClassLibrary.dll. Answers from the machine's network interfaces: connected when one
 * other than loopback is up.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

int InternetGetConnectedState(int *lpdwFlags, int dwReserved)
{
    struct ifaddrs *lista, *i;
    int conectado = 0;
    *lpdwFlags = 0;
    if (getifaddrs(&lista) != 0)
        return 0;
    for (i = lista; i != NULL; i = i->ifa_next)
        if ((i->ifa_flags & IFF_UP) && !(i->ifa_flags & IFF_LOOPBACK))
            conectado = 1;
    freeifaddrs(lista);
    if (conectado)
        *lpdwFlags = 0x02; /* INTERNET_CONNECTION_LAN */
    return conectado;
}
