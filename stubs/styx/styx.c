/*
 * Stand-in for the native tunnel library styx (styx_x64.dll, styx_x86.dll), written from how
 * Proxies/NativeFuncs.cs and LocalTunnel.cs call it. ModuleMain fills slot 0 with start and slot 1
 * with stop. start(local, remote, callback, arg) listens on the local "address:port", relays every
 * accepted connection to the remote "address:port" both ways, calls callback(arg, 0) once it
 * listens (or a non-zero code when it can't) and returns 0 once started. stop closes the listener
 * and every relay. As the functions take no handle, each ModuleMain call hands out a pair of its
 * own from a fixed set of TUNNELS, each pair acting on a tunnel of its own, so that tunnels run side
 * by side; stop gives the pair back. With every pair out, ModuleMain leaves the slots zero.
 *
 *   x86_64-w64-mingw32-gcc -O2 -shared -static-libgcc -o styx_x64.dll styx.c -lws2_32
 */
#include <winsock2.h>
#include <ws2tcpip.h>
#include <windows.h>
#include <string.h>

#define TUNNELS 16
#define MAX_SOCKETS 1024
#define EVENT_CONNECTED 0

typedef void (__cdecl *event_callback)(void *arg, int event);

struct pump_args
{
    SOCKET from;
    SOCKET to;
};

struct tunnel
{
    int handed;
    SOCKET listener;
    SOCKET sockets[MAX_SOCKETS];
    struct addrinfo *remote_address;
};

/* A tunnel and the listener or client socket that a thread serves of it. */
struct thread_args
{
    struct tunnel *tunnel;
    SOCKET socket;
};

static CRITICAL_SECTION lock;
static struct tunnel tunnels[TUNNELS];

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
static int track(struct tunnel *tunnel, SOCKET socket, SOCKET replace)
{
    int i;
    int done = 0;
    EnterCriticalSection(&lock);
    for (i = 0; i < MAX_SOCKETS && !done; i++)
    {
        if (tunnel->sockets[i] == replace)
        {
            tunnel->sockets[i] = socket;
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

/* Runs routine on a thread of its own with the tunnel and socket; returns 0 when it can't. */
static int run(LPTHREAD_START_ROUTINE routine, struct tunnel *tunnel, SOCKET socket)
{
    struct thread_args *args = HeapAlloc(GetProcessHeap(), 0, sizeof *args);
    HANDLE thread;
    if (args == NULL)
    {
        return 0;
    }
    args->tunnel = tunnel;
    args->socket = socket;
    thread = CreateThread(NULL, 0, routine, args, 0, NULL);
    if (thread == NULL)
    {
        HeapFree(GetProcessHeap(), 0, args);
        return 0;
    }
    CloseHandle(thread);
    return 1;
}

static DWORD WINAPI relay(LPVOID parameter)
{
    struct thread_args args = *(struct thread_args *)parameter;
    struct tunnel *tunnel = args.tunnel;
    SOCKET client = args.socket;
    SOCKET remote = INVALID_SOCKET;
    struct addrinfo *address;

    HeapFree(GetProcessHeap(), 0, parameter);
    if (!track(tunnel, client, INVALID_SOCKET))
    {
        closesocket(client);
        return 0;
    }
    for (address = tunnel->remote_address; address != NULL; address = address->ai_next)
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
    if (remote != INVALID_SOCKET && track(tunnel, remote, INVALID_SOCKET))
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
        track(tunnel, INVALID_SOCKET, remote);
    }
    if (remote != INVALID_SOCKET)
    {
        closesocket(remote);
    }
    track(tunnel, INVALID_SOCKET, client);
    closesocket(client);
    return 0;
}

static DWORD WINAPI accept_loop(LPVOID parameter)
{
    struct thread_args args = *(struct thread_args *)parameter;
    HeapFree(GetProcessHeap(), 0, parameter);
    for (;;)
    {
        SOCKET client = accept(args.socket, NULL, NULL);
        if (client == INVALID_SOCKET)
        {
            return 0;
        }
        if (!run(relay, args.tunnel, client))
        {
            closesocket(client);
        }
    }
}

static int server_start(struct tunnel *tunnel, const char *local, const char *remote, event_callback callback, void *arg)
{
    WSADATA data;
    struct addrinfo *local_address = NULL;
    SOCKET server = INVALID_SOCKET;
    int code = 0;

    if (tunnel->listener != INVALID_SOCKET)
    {
        code = WSAEADDRINUSE;
    }
    else if (WSAStartup(MAKEWORD(2, 2), &data) != 0)
    {
        code = WSASYSNOTREADY;
    }
    else
    {
        if (tunnel->remote_address != NULL)
        {
            freeaddrinfo(tunnel->remote_address);
            tunnel->remote_address = NULL;
        }
        if (resolve(local, 1, &local_address) != 0 || resolve(remote, 0, &tunnel->remote_address) != 0)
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
        tunnel->listener = server;
        callback(arg, EVENT_CONNECTED);
        if (run(accept_loop, tunnel, server))
        {
            return 0;
        }
        tunnel->listener = INVALID_SOCKET;
        code = (int)GetLastError();
    }
    if (server != INVALID_SOCKET)
    {
        closesocket(server);
    }
    callback(arg, code != 0 ? code : -1);
    return code != 0 ? code : -1;
}

static void server_stop(struct tunnel *tunnel)
{
    int i;
    EnterCriticalSection(&lock);
    if (tunnel->listener != INVALID_SOCKET)
    {
        closesocket(tunnel->listener);
        tunnel->listener = INVALID_SOCKET;
    }
    for (i = 0; i < MAX_SOCKETS; i++)
    {
        if (tunnel->sockets[i] != INVALID_SOCKET)
        {
            shutdown(tunnel->sockets[i], SD_BOTH);
        }
    }
    tunnel->handed = 0;
    LeaveCriticalSection(&lock);
}

/* The start and stop pair of tunnel n. */
#define PAIR(n) \
    static int __cdecl start_##n(const char *local, const char *remote, event_callback callback, void *arg) \
    { \
        return server_start(&tunnels[n], local, remote, callback, arg); \
    } \
    static void __cdecl stop_##n(void) \
    { \
        server_stop(&tunnels[n]); \
    }
#define ENTRY(n) { (void *)start_##n, (void *)stop_##n }

PAIR(0) PAIR(1) PAIR(2) PAIR(3) PAIR(4) PAIR(5) PAIR(6) PAIR(7)
PAIR(8) PAIR(9) PAIR(10) PAIR(11) PAIR(12) PAIR(13) PAIR(14) PAIR(15)

static void *const pairs[TUNNELS][2] =
{
    ENTRY(0), ENTRY(1), ENTRY(2), ENTRY(3), ENTRY(4), ENTRY(5), ENTRY(6), ENTRY(7),
    ENTRY(8), ENTRY(9), ENTRY(10), ENTRY(11), ENTRY(12), ENTRY(13), ENTRY(14), ENTRY(15)
};

__declspec(dllexport) void __cdecl ModuleMain(void **slots)
{
    int n;
    EnterCriticalSection(&lock);
    for (n = 0; n < TUNNELS && tunnels[n].handed; n++)
    {
    }
    if (n < TUNNELS)
    {
        tunnels[n].handed = 1;
        slots[0] = pairs[n][0];
        slots[1] = pairs[n][1];
    }
    LeaveCriticalSection(&lock);
}

BOOL WINAPI DllMain(HINSTANCE instance, DWORD reason, LPVOID reserved)
{
    int n;
    int i;
    if (reason == DLL_PROCESS_ATTACH)
    {
        InitializeCriticalSection(&lock);
        for (n = 0; n < TUNNELS; n++)
        {
            tunnels[n].listener = INVALID_SOCKET;
            for (i = 0; i < MAX_SOCKETS; i++)
            {
                tunnels[n].sockets[i] = INVALID_SOCKET;
            }
        }
    }
    return TRUE;
}
