/*
 * Stand-in for the native tunnel library styx (styx_x64.dll, styx_x86.dll), written from how
 * Proxies/NativeFuncs.cs and LocalTunnel.cs call it. ModuleMain fills slot 0 with start and slot 1
 * with stop. start(local, remote, callback, arg) listens on the local "address:port", relays every
 * accepted connection to the remote "address:port" both ways, calls callback(arg, 0) once it
 * listens (or a non-zero code when it can't) and returns 0 once started. stop closes the listener
 * and every relay. One loaded module serves one tunnel at a time, as its functions take no handle.
 *
 *   x86_64-w64-mingw32-gcc -O2 -shared -static-libgcc -o styx_x64.dll styx.c -lws2_32
 */
#include <winsock2.h>
#include <ws2tcpip.h>
#include <windows.h>
#include <string.h>

#define MAX_SOCKETS 1024
#define EVENT_CONNECTED 0

typedef void (__cdecl *event_callback)(void *arg, int event);

struct pump_args
{
    SOCKET from;
    SOCKET to;
};

static CRITICAL_SECTION lock;
static SOCKET listener = INVALID_SOCKET;
static SOCKET sockets[MAX_SOCKETS];
static struct addrinfo *remote_address;

/* Splits "address:port" or "[address]:port" and resolves it. */
static int resolve(const char *text, int passive, struct addrinfo **result)
{
    char host[256];
    const char *colon = strrchr(text, ':');
    size_t length;
    char *name = host;
    struct addrinfo hints;

    if (colon == NULL || (size_t)(colon - text) >= sizeof host)
    {
        return -1;
    }
    length = (size_t)(colon - text);
    memcpy(host, text, length);
    host[length] = '\0';
    if (length > 1 && host[0] == '[' && host[length - 1] == ']')
    {
        host[length - 1] = '\0';
        name++;
    }
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    hints.ai_protocol = IPPROTO_TCP;
    hints.ai_flags = passive ? AI_PASSIVE : 0;
    return getaddrinfo(name, colon + 1, &hints, result);
}

/* Keeps a relay's socket so that stop can end it; returns 0 when there is no room. */
static int track(SOCKET socket, SOCKET replace)
{
    int i;
    int done = 0;
    EnterCriticalSection(&lock);
    for (i = 0; i < MAX_SOCKETS && !done; i++)
    {
        if (sockets[i] == replace)
        {
            sockets[i] = socket;
            done = 1;
        }
    }
    LeaveCriticalSection(&lock);
    return done;
}

/* Copies one direction until either side ends, then ends both. */
static DWORD WINAPI pump(LPVOID parameter)
{
    struct pump_args *args = parameter;
    char buffer[16384];
    int received;
    while ((received = recv(args->from, buffer, sizeof buffer, 0)) > 0)
    {
        int sent = 0;
        while (sent < received)
        {
            int written = send(args->to, buffer + sent, received - sent, 0);
            if (written <= 0)
            {
                goto end;
            }
            sent += written;
        }
    }
end:
    shutdown(args->from, SD_BOTH);
    shutdown(args->to, SD_BOTH);
    return 0;
}

static DWORD WINAPI relay(LPVOID parameter)
{
    SOCKET client = (SOCKET)parameter;
    SOCKET remote = INVALID_SOCKET;
    struct addrinfo *address;

    if (!track(client, INVALID_SOCKET))
    {
        closesocket(client);
        return 0;
    }
    for (address = remote_address; address != NULL; address = address->ai_next)
    {
        remote = socket(address->ai_family, address->ai_socktype, address->ai_protocol);
        if (remote != INVALID_SOCKET && connect(remote, address->ai_addr, (int)address->ai_addrlen) == 0)
        {
            break;
        }
        if (remote != INVALID_SOCKET)
        {
            closesocket(remote);
        }
        remote = INVALID_SOCKET;
    }
    if (remote != INVALID_SOCKET && track(remote, INVALID_SOCKET))
    {
        struct pump_args forth = { client, remote };
        struct pump_args back = { remote, client };
        HANDLE thread = CreateThread(NULL, 0, pump, &back, 0, NULL);
        pump(&forth);
        if (thread != NULL)
        {
            WaitForSingleObject(thread, INFINITE);
            CloseHandle(thread);
        }
        track(INVALID_SOCKET, remote);
    }
    if (remote != INVALID_SOCKET)
    {
        closesocket(remote);
    }
    track(INVALID_SOCKET, client);
    closesocket(client);
    return 0;
}

static DWORD WINAPI accept_loop(LPVOID parameter)
{
    SOCKET server = (SOCKET)parameter;
    for (;;)
    {
        SOCKET client = accept(server, NULL, NULL);
        HANDLE thread;
        if (client == INVALID_SOCKET)
        {
            return 0;
        }
        thread = CreateThread(NULL, 0, relay, (LPVOID)client, 0, NULL);
        if (thread == NULL)
        {
            closesocket(client);
        }
        else
        {
            CloseHandle(thread);
        }
    }
}

static int __cdecl server_start(const char *local, const char *remote, event_callback callback, void *arg)
{
    WSADATA data;
    struct addrinfo *local_address = NULL;
    SOCKET server = INVALID_SOCKET;
    HANDLE thread;
    int code = 0;

    if (listener != INVALID_SOCKET)
    {
        code = WSAEADDRINUSE;
    }
    else if (WSAStartup(MAKEWORD(2, 2), &data) != 0)
    {
        code = WSASYSNOTREADY;
    }
    else
    {
        if (remote_address != NULL)
        {
            freeaddrinfo(remote_address);
            remote_address = NULL;
        }
        if (resolve(local, 1, &local_address) != 0 || resolve(remote, 0, &remote_address) != 0)
        {
            code = WSAHOST_NOT_FOUND;
        }
        else if ((server = socket(local_address->ai_family, SOCK_STREAM, IPPROTO_TCP)) == INVALID_SOCKET ||
                 bind(server, local_address->ai_addr, (int)local_address->ai_addrlen) != 0 ||
                 listen(server, SOMAXCONN) != 0)
        {
            code = WSAGetLastError();
        }
        if (local_address != NULL)
        {
            freeaddrinfo(local_address);
        }
    }
    if (code == 0)
    {
        listener = server;
        callback(arg, EVENT_CONNECTED);
        thread = CreateThread(NULL, 0, accept_loop, (LPVOID)server, 0, NULL);
        if (thread != NULL)
        {
            CloseHandle(thread);
            return 0;
        }
        listener = INVALID_SOCKET;
        code = (int)GetLastError();
    }
    if (server != INVALID_SOCKET)
    {
        closesocket(server);
    }
    callback(arg, code != 0 ? code : -1);
    return code != 0 ? code : -1;
}

static void __cdecl server_stop(void)
{
    int i;
    EnterCriticalSection(&lock);
    if (listener != INVALID_SOCKET)
    {
        closesocket(listener);
        listener = INVALID_SOCKET;
    }
    for (i = 0; i < MAX_SOCKETS; i++)
    {
        if (sockets[i] != INVALID_SOCKET)
        {
            shutdown(sockets[i], SD_BOTH);
        }
    }
    LeaveCriticalSection(&lock);
}

__declspec(dllexport) void __cdecl ModuleMain(void **slots)
{
    slots[0] = (void *)server_start;
    slots[1] = (void *)server_stop;
}

BOOL WINAPI DllMain(HINSTANCE instance, DWORD reason, LPVOID reserved)
{
    int i;
    if (reason == DLL_PROCESS_ATTACH)
    {
        InitializeCriticalSection(&lock);
        for (i = 0; i < MAX_SOCKETS; i++)
        {
            sockets[i] = INVALID_SOCKET;
        }
    }
    return TRUE;
}
