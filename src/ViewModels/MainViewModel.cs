/*
 * Drives the main window of a proxy client: it pages proxy, history and announcement lists from an
 * HTTP API, opens a local tunnel plus a local proxy listener for a chosen proxy, and shows live
 * connections. On view load InitializeEnvironmentAsync loads settings, the saved proxy filter, the
 * lists, the customer and the forward ports in a fixed order. Connecting asks the API for a tunnel
 * token, starts or reuses a native tunnel bound to loopback, then starts a ProxyListener that
 * relays through it. One ConnectionReporter feeds a keyed connection table that a one-second
 * DispatcherTimer copies into the bound Connections list, and setting changes rebuild forward
 * ports or the embedded HTTP API server and are saved each time.
 */
using HandyControl.Data;
using Humanizer;
using Lantatro.App.AbpModels;
using Lantatro.App.Controllers;
using Lantatro.App.Managers;
using Lantatro.App.Models;
using Lantatro.App.Proxies;
using Lantatro.App.Services;
using Lantatro.NetProxy;
using Lantatro.NetProxy.Configurations;
using Lantatro.NetProxy.Listeners;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Net;
using System.Net.NetworkInformation;
using EmbedIO;
using EmbedIO.WebApi;
using static System.Environment;
using TimeZone = Lantatro.App.Models.TimeZone;

namespace Lantatro.App.ViewModels
{
    /// <summary>
    /// Holds the bindable state for the view; every setter below raises PropertyChanged only when
    /// the new value differs from the stored one, so assigning an equal value again notifies
    /// nothing.
    /// </summary>
    public class MainViewModel : BindableBase
    {
        #region Constants
        /// <summary>
        /// File name under which SaveProxyFilterAsync stores the proxy search filter as JSON and
        /// from which LoadProxyFilterAsync reads it back.
        /// </summary>
        private const String PROXY_FILTER_FILE = ".limitproxy.request";
        /// <summary>
        /// Native tunnel libraries, picked by process bitness in StartLocalTunnelAsync and loaded
        /// from the Thirdparties folder under the application base directory.
        /// </summary>
        private const String TUNNEL_DLL_X32 = "styx_x86.dll";
        private const String TUNNEL_DLL_X64 = "styx_x64.dll";
        /// <summary>
        /// Page size for the proxy and history lists; page n skips (n - 1) * 50 items, so page 3
        /// starts at item 100.
        /// </summary>
        private const Int32 MAX_RESULT_COUNT = 50;
        private const Int32 DYNAMIC_PORT_START = 49152;
        #endregion

        #region Private Readonly Fields
        private readonly HttpApiManager _httpApi;
        private readonly I18nService _i18n;
        private readonly DialogManager _dialog;
        private readonly SystemProxyManager _systemProxy;
        /// <summary>
        /// Live connections keyed by the hash code of the client's remote endpoint; written by the
        /// reporter event handlers and read on each timer tick.
        /// </summary>
        private readonly ConnectionCollection _connections = new ConnectionCollection();
        private readonly ConnectionReporter _reporter;
        /// <summary>
        /// Ticks once per second to rebuild Connections; it is started only by
        /// RecordConnection(true) or ClearConnection, not by the constructor.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Bypass list written to the system proxy setting, joined with semicolons: localhost,
        /// loopback, the 10, 172.16 to 172.31 and 192.168 private ranges, and the Windows
        /// &lt;local&gt; token for plain host names.
        /// </summary>
        private readonly String[] _proxyOverride = new[]
        {
            "localhost",
            "127.*",
            "10.*",
            "172.16.*",
            "172.17.*",
            "172.18.*",
            "172.19.*",
            "172.20.*",
            "172.21.*",
            "172.22.*",
            "172.23.*",
            "172.24.*",
            "172.25.*",
            "172.26.*",
            "172.27.*",
            "172.28.*",
            "172.29.*",
            "172.30.*",
            "172.31.*",
            "192.168.*",
            "<local>",
        };
        #endregion

        #region Static Fields
        /// <summary>
        /// Caches shared by all instances and never emptied in this class: _pids maps a connection
        /// hash code to its owning process id and _apps maps a process id to its application info,
        /// so each successful lookup runs once per key.
        /// </summary>
        private static readonly Dictionary<Int32, AppInfo> _apps = new Dictionary<Int32, AppInfo>();
        private static readonly Dictionary<Int32, Int32> _pids = new Dictionary<Int32, Int32>();
        #endregion

        #region Public Static Properties
        /// <summary>
        /// Native tunnels keyed by the remote endpoint's host:port text as produced by IPEndPoint
        /// formatting; ConnectLocalTunnelAsync reuses a connected entry and replaces a disconnected
        /// one.
        /// </summary>
        public static Dictionary<String, LocalTunnel> LocalTunnels { get; set; } = new Dictionary<String, LocalTunnel>();
        #endregion

        #region Public Properties
        private AppSetting _setting;
        public AppSetting Setting
        {
            get => _setting;
            set
            {
                if (Object.Equals(_setting, value))
                {
                    return;
                }
                _setting = value;
                OnPropertyChanged(nameof(Setting));
            }
        }

        private ObservableCollection<Proxy> _proxies = new ObservableCollection<Proxy>();
        public ObservableCollection<Proxy> Proxies
        {
            get => _proxies;
            set
            {
                if (Object.Equals(Proxies, value))
                {
                    return;
                }
                _proxies = value;
                OnPropertyChanged(nameof(Proxies));
            }
        }

        private ObservableCollection<PortForwarding> _forwardings = new ObservableCollection<PortForwarding>();
        public ObservableCollection<PortForwarding> Forwardings
        {
            get => _forwardings;
            set
            {
                if (Object.Equals(Forwardings, value))
                {
                    return;
                }
                _forwardings = value;
                OnPropertyChanged(nameof(Forwardings));
            }
        }

        private ObservableCollection<History> _histories = new ObservableCollection<History>();
        public ObservableCollection<History> Histories
        {
            get => _histories;
            set
            {
                if (Object.Equals(Histories, value))
                {
                    return;
                }
                _histories = value;
                OnPropertyChanged(nameof(Histories));
            }
        }

        private ObservableCollection<Announce> _announcements = new ObservableCollection<Announce>();
        public ObservableCollection<Announce> Announcements
        {
            get => _announcements;
            set
            {
                if (Object.Equals(Announcements, value))
                {
                    return;
                }
                _announcements = value;
                OnPropertyChanged(nameof(Announcements));
            }
        }

        private ObservableCollection<Connection> _connectionItems = new ObservableCollection<Connection>();
        public ObservableCollection<Connection> Connections
        {
            get => _connectionItems;
            set
            {
                if (Object.Equals(Connections, value))
                {
                    return;
                }
                _connectionItems = value;
                OnPropertyChanged(nameof(Connections));
            }
        }

        private ProxyListener _proxyListener;
        public ProxyListener ProxyListener
        {
            get => _proxyListener;
            set
            {
                if (Object.Equals(_proxyListener, value))
                {
                    return;
                }
                _proxyListener = value;
                OnPropertyChanged(nameof(ProxyListener));
            }
        }
         
        private WebServer _webServer;
        public WebServer WebServer
        {
            get => _webServer;
            set
            {
                if (Object.Equals(_webServer, value))
                {
                    return;
                }
                _webServer = value;
                OnPropertyChanged(nameof(WebServer));
            }
        }

        /// <summary>
        /// Page indexes are 1-based; ProxyPages is recomputed from the server's total count on
        /// every successful fetch.
        /// </summary>
        private Int32 _proxyIndex = 1;
        public Int32 ProxyIndex
        {
            get => _proxyIndex;
            set
            {
                if (_proxyIndex == value)
                {
                    return;
                }
                _proxyIndex = value;
                OnPropertyChanged(nameof(ProxyIndex));
            }
        }

        private Int32 _proxyPages = 1;
        public Int32 ProxyPages
        {
            get => _proxyPages;
            set
            {
                if (_proxyPages == value)
                {
                    return;
                }
                _proxyPages = value;
                OnPropertyChanged(nameof(ProxyPages));
            }
        }

        private Int32 _historyIndex = 1;
        public Int32 HistoryIndex
        {
            get => _historyIndex;
            set
            {
                if (_historyIndex == value)
                {
                    return;
                }
                _historyIndex = value;
                OnPropertyChanged(nameof(HistoryIndex));
            }
        }

        private Int32 _historyPages = 1;
        public Int32 HistoryPages
        {
            get => _historyPages;
            set
            {
                if (_historyPages == value)
                {
                    return;
                }
                _historyPages = value;
                OnPropertyChanged(nameof(HistoryPages));
            }
        }

        private Int32 _announcementIndex = 1;
        public Int32 AnnouncementIndex
        {
            get => _announcementIndex;
            set
            {
                if (_announcementIndex == value)
                {
                    return;
                }
                _announcementIndex = value;
                OnPropertyChanged(nameof(AnnouncementIndex));
            }
        }

        private Int32 _announcementPages = 1;
        public Int32 AnnouncementPages
        {
            get => _announcementPages;
            set
            {
                if (_announcementPages == value)
                {
                    return;
                }
                _announcementPages = value;
                OnPropertyChanged(nameof(AnnouncementPages));
            }
        }

        private Boolean _isConnected = false;
        public Boolean IsConnected
        {
            get => _isConnected;
            set
            {
                if (_isConnected == value)
                {
                    return;
                }
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        private string _localAddress;
        public string LocalAddress
        {
            get => _localAddress;
            set
            {
                if (string.Equals(_localAddress, value, StringComparison.Ordinal))
                {
                    return;
                }
                _localAddress = value;
                OnPropertyChanged(nameof(LocalAddress));
            }
        }

        /// <summary>
        /// Null while disconnected; ConnectHttpTunnelAsync sets it before the tunnel opens and
        /// Disconnect clears it. SetSystemProxy reads .Value, so it must not run while this is
        /// null.
        /// </summary>
        private Int32? _localPort;
        public Int32? LocalPort
        {
            get => _localPort;
            set
            {
                if (Object.Equals(LocalPort, value))
                {
                    return;
                }
                _localPort = value;
                OnPropertyChanged(nameof(LocalPort));
            }
        }

        private TimeZone _timeZone;
        public TimeZone TimeZone
        {
            get => _timeZone;
            set
            {
                if (Object.Equals(_timeZone, value))
                {
                    return;
                }
                _timeZone = value;
                OnPropertyChanged(nameof(TimeZone));
            }
        }

        /// <summary>
        /// Assigned only after a new listener reports that it is running.
        /// </summary>
        private Proxy _connectedProxy;
        public Proxy ConnectedProxy
        {
            get => _connectedProxy;
            set
            {
                if (Object.Equals(_connectedProxy, value))
                {
                    return;
                }
                _connectedProxy = value;
                OnPropertyChanged(nameof(ConnectedProxy));
            }
        }

        private Proxy _selectedProxy;
        public Proxy SelectedProxy
        {
            get => _selectedProxy;
            set
            {
                if (Object.Equals(_selectedProxy, value))
                {
                    return;
                }
                _selectedProxy = value;
                OnPropertyChanged(nameof(SelectedProxy));
            }
        }

        private History _selectedHistory;
        public History SelectedHistory
        {
            get => _selectedHistory;
            set
            {
                if (Object.Equals(_selectedHistory, value))
                {
                    return;
                }
                _selectedHistory = value;
                OnPropertyChanged(nameof(SelectedHistory));
            }
        }

        /// <summary>
        /// Starts non-null so balance checks have an object before the first GetMeAsync reply;
        /// replaced by GetMeAsync and by each tunnel token reply.
        /// </summary>
        private Customer _customer = new Customer();
        public Customer Customer
        {
            get => _customer;
            set
            {
                if (Object.Equals(_customer, value))
                {
                    return;
                }
                _customer = value;
                OnPropertyChanged(nameof(Customer));
            }
        }

        /// <summary>
        /// Current proxy search filter; reset by ClearFilter("Proxy") and persisted after each
        /// proxy search or page move.
        /// </summary>
        private ProxyListRequest _proxyRequest = new ProxyListRequest();
        public ProxyListRequest ProxyRequest
        {
            get => _proxyRequest;
            set
            {
                if (Object.Equals(_proxyRequest, value))
                {
                    return;
                }
                _proxyRequest = value;
                OnPropertyChanged(nameof(ProxyRequest));
            }
        }

        private HistoryListRequest _historyRequest = new HistoryListRequest();
        public HistoryListRequest HistoryRequest
        {
            get => _historyRequest;
            set
            {
                if (Object.Equals(_historyRequest, value))
                {
                    return;
                }
                _historyRequest = value;
                OnPropertyChanged(nameof(HistoryRequest));
            }
        }
        #endregion

        #region Commands
        public DelegateCommand ViewLoadedCommand { get; }
        public DelegateCommand SearchProxyCommand { get; }
        public DelegateCommand SearchHistoryCommand { get; }
        public DelegateCommand PreviousProxyCommand { get; }
        public DelegateCommand NextProxyCommand { get; }
        public DelegateCommand PreviousHistoryCommand { get; }
        public DelegateCommand NextHistoryCommand { get; }
        public DelegateCommand EditRemarkCommand { get; }
        public DelegateCommand DisconnectCommand { get; }
        public DelegateCommand ConnectProxyCommand { get; }
        public DelegateCommand CopyProxyCommand { get; }
        public DelegateCommand ViewProxyCommand { get; }
        public DelegateCommand ConnectHistoryCommand { get; }
        public DelegateCommand CopyHistoryCommand { get; }
        public DelegateCommand ViewHistoryCommand { get; }
        public DelegateCommand ViewForwardingCommand { get; }
        public DelegateCommand ClearConnectCommand { get; }
        public DelegateCommand GetCustomerCommand { get; }
        public DelegateCommand<string> ClearFilterCommand { get; }
        public DelegateCommand<Proxy> SelectProxyCommand { get; }
        public DelegateCommand<History> SelectHistoryCommand { get; }
        public DelegateCommand<Boolean?> RecordConnectCommand { get; }
        public DelegateCommand<PortForwarding> ForwardProxyCommand { get; }
        public DelegateCommand<PortForwarding> ForwardHistoryCommand { get; }
        public DelegateCommand<FunctionEventArgs<Int32>> AnnouncementPageChangedCommand { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Wires every command to its handler and hooks the reporter events; the timer is
        /// configured but left stopped. Nothing is fetched here, since ViewLoadedCommand triggers
        /// the initial load.
        /// </summary>
        public MainViewModel(HttpApiManager httpApi, I18nService i18N, DialogManager dialog, SystemProxyManager systemProxy)
        {
            _httpApi = httpApi;
            _i18n = i18N;
            _dialog = dialog;
            _systemProxy = systemProxy;
            // This one reporter is passed to every ProxyListener and PortForwarding, so
            // connections from both end up in the same table.
            _reporter = new ConnectionReporter();

            ViewLoadedCommand = new DelegateCommand(ViewLoaded);
            SearchProxyCommand = new DelegateCommand(SearchProxy);
            SearchHistoryCommand = new DelegateCommand(SearchHistory);
            PreviousProxyCommand = new DelegateCommand(PreviousProxy);
            NextProxyCommand = new DelegateCommand(NextProxy);
            PreviousHistoryCommand = new DelegateCommand(PreviousHistory);
            NextHistoryCommand = new DelegateCommand(NextHistory);
            EditRemarkCommand = new DelegateCommand(EditRemark);
            DisconnectCommand = new DelegateCommand(Disconnect);
            ConnectProxyCommand = new DelegateCommand(ConnectProxy);
            CopyProxyCommand = new DelegateCommand(CopyProxy);
            ViewProxyCommand = new DelegateCommand(ViewProxy);
            ConnectHistoryCommand = new DelegateCommand(ConnectHistory);
            CopyHistoryCommand = new DelegateCommand(CopyHistory);
            ViewHistoryCommand = new DelegateCommand(ViewHistory);
            ViewForwardingCommand = new DelegateCommand(ViewForwarding);
            ClearConnectCommand = new DelegateCommand(ClearConnection);
            GetCustomerCommand = new DelegateCommand(GetCustomer);
            ForwardProxyCommand = new DelegateCommand<PortForwarding>(ForwardProxy);
            ForwardHistoryCommand = new DelegateCommand<PortForwarding>(ForwardHistory);
            ClearFilterCommand = new DelegateCommand<string>(ClearFilter);
            SelectProxyCommand = new DelegateCommand<Proxy>(SelectProxy);
            SelectHistoryCommand = new DelegateCommand<History>(SelectHistory);
            RecordConnectCommand = new DelegateCommand<Boolean?>(RecordConnection);
            AnnouncementPageChangedCommand = new DelegateCommand<FunctionEventArgs<Int32>>(AnnouncementPageChanged);

            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += TimerTick;

            _reporter.AcceptedEvent += OnReporterAccepted;
            _reporter.ReportEvent += OnReporterReport;
            _reporter.EndedEvent += OnReporterEnded;
        }
        #endregion

        #region Private Methods
        private void TimerTick(Object sender, EventArgs e)
        {
            SyncConnection();
        }

        /// <summary>
        /// Rebuilds the bound list from scratch on each tick through GetConnection, so rows show
        /// byte totals as of the last report event.
        /// </summary>
        private void SyncConnection()
        {
            Connections.Clear();
            Connections.AddRange(_connections.Select(x => GetConnection(x.Key, x.Value)));
        }

        /// <summary>
        /// TryAdd keeps the existing entry when the hash code is already present, so a repeated
        /// accept does not reset its start time or counters.
        /// </summary>
        private void OnReporterAccepted(ClientAcceptedArgs args)
        {
            _connections.TryAdd(args.RemoteEndPoint.GetHashCode(), new ConnectionDetail
            {
                HashCode = args.RemoteEndPoint.GetHashCode(),
                RemoteEndPoint = args.RemoteEndPoint,
                TargetHost = args.TargetHost,
                TargetPort = args.TargetPort,
                ProxyType = args.ProxyType,
                AcceptedTime = DateTime.Now
            });
        }

        /// <summary>
        /// Reports carry running totals rather than deltas, so they overwrite the stored byte
        /// counts; reports for an unknown key are dropped.
        /// </summary>
        private void OnReporterReport(ClientReportArgs args)
        {
            if (_connections.TryGetValue(args.RemoteEndPoint.GetHashCode(), out var detail))
            {
                switch (args.ThroughputType)
                {
                    case ThroughputType.Received:
                        detail.ReceivedBytes = args.TotalBytes;
                        break;
                    case ThroughputType.Sent:
                        detail.SentBytes = args.TotalBytes;
                        break;
                }
            }
        }

        /// <summary>
        /// Removing the entry makes its row vanish on the next tick; the process caches keep their
        /// entries.
        /// </summary>
        private void OnReporterEnded(ClientEndedArgs args)
        {
            _connections.TryRemove(args.RemoteEndPoint.GetHashCode(), out ConnectionDetail detail);
        }

        /// <summary>
        /// async void because it handles an event. A port range or LAN change frees every in-use
        /// forwarding and rebuilds the list; an EnableHttpApi change starts or disposes the server.
        /// Every property change, listed here or not, ends by saving the whole setting.
        /// </summary>
        private async void OnSettingPropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AppSetting.ForwardPortStart):
                case nameof(AppSetting.ForwardPortEnd):
                case nameof(AppSetting.ForwardAllowLAN):
                    GenerateForwardPort();
                    break;
                case nameof(AppSetting.EnableHttpApi):
                    await EnableHttpApiAsync();
                    break;
            }
            await Setting.SaveAsync();
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// Looks up a localized string by key, passing the format arguments through to the i18n
        /// service.
        /// </summary>
        private string L(string key, params object[] args) => _i18n.L(key, args);

        private async void ViewLoaded()
        {
            await InitializeEnvironmentAsync();
        }

        /// <summary>
        /// Resets to page 1 before fetching, since a new filter may yield fewer pages than the
        /// current index; the filter is saved only after the fetch.
        /// </summary>
        private async void SearchProxy()
        {
            ProxyIndex = 1;
            await GetProxyListAsync();
            await SaveProxyFilterAsync();
        }

        /// <summary>
        /// Same as SearchProxy but the history filter is not persisted.
        /// </summary>
        private async void SearchHistory()
        {
            HistoryIndex = 1;
            await GetHistoryListAsync();
        }

        /// <summary>
        /// Requires a selected proxy and a positive balance, the balance being refreshed from the
        /// server first. HttpTunnel proxies go through ForwardHttpTunnel with the chosen port
        /// entry, and afterwards both lists are fetched again.
        /// </summary>
        private async void ForwardProxy(PortForwarding portForwarding)
        {
            if (SelectedProxy is null)
            { 
                await _dialog.WarningAsync(L("Text.Proxy.Dialog.Forward.NoSelected.Title"), L("Text.Proxy.Dialog.Forward.NoSelected.Content")); 
                return;
            }
            if (!await CheckBalanceAsync())
            {
                return;
            }

            switch (SelectedProxy.ProxyType)
            {
                case "HttpTunnel":
                    await ForwardHttpTunnel(portForwarding, SelectedProxy);
                    break;
                case "HTTP":
                    break;
                case "HTTPS":
                    break;
                case "Socks4":
                    break;
                case "Socks5":
                    break;
            }
            await GetProxyListAsync();
            await GetHistoryListAsync();
        }

        private async void ForwardHistory(PortForwarding portForwarding)
        {
            if (SelectedHistory is null)
            {
                await _dialog.WarningAsync(L("Text.History.Dialog.Forward.NoSelected.Title"), L("Text.History.Dialog.Forward.NoSelected.Content"));
                return;
            }
            // History entries carry their proxy's last known status; anything but Online is
            // refused before a token is requested.
            if (SelectedHistory.Proxy.ProxyStatus != ProxyStatus.Online)
            {
                await _dialog.WarningAsync(L("Text.History.Dialog.Forward.NotOnline.Title"), L("Text.History.Dialog.Forward.NotOnline.Content"));
                return;
            }
            if (!await CheckBalanceAsync())
            {
                return;
            }

            switch (SelectedHistory.Proxy.ProxyType)
            {
                case "HttpTunnel":
                    await ForwardHttpTunnel(portForwarding, SelectedHistory.Proxy);
                    break;
                case "HTTP":
                    break;
                case "HTTPS":
                    break;
                case "Socks4":
                    break;
                case "Socks5":
                    break;
            }
            await GetHistoryListAsync();
        }

        /// <summary>
        /// The tag comes from the view and any other value leaves both filters untouched; a cleared
        /// proxy filter is saved only on the next proxy search or page move.
        /// </summary>
        private void ClearFilter(string tag)
        {
            switch (tag)
            {
                case "Proxy":
                    ProxyRequest = new ProxyListRequest();
                    break;
                case "History":
                    HistoryRequest = new HistoryListRequest();
                    break;
            }
        }

        /// <summary>
        /// At page 1 the index stays put but the page is still fetched and the filter saved, so
        /// this also acts as a refresh.
        /// </summary>
        private async void PreviousProxy()
        {
            if (ProxyIndex > 1)
            {
                ProxyIndex--;
            }
            await GetProxyListAsync();
            await SaveProxyFilterAsync();
        }

        /// <summary>
        /// Stops at ProxyPages; after a search with no results ProxyPages is 0 and the index stays
        /// at 1.
        /// </summary>
        private async void NextProxy()
        {
            if (ProxyIndex < ProxyPages)
            {
                ProxyIndex++;
            }
            await GetProxyListAsync();
            await SaveProxyFilterAsync();
        }

        /// <summary>
        /// Same clamping as the proxy pager, with a fetch even at the bounds, but nothing is saved.
        /// </summary>
        private async void PreviousHistory()
        {
            if (HistoryIndex > 1)
            {
                HistoryIndex--;
            }
            await GetHistoryListAsync();
        }

        private async void NextHistory()
        {
            if (HistoryIndex < HistoryPages)
            {
                HistoryIndex++;
            }
            await GetHistoryListAsync();
        }

        private void SelectProxy(Proxy item)
        {
            this.SelectedProxy = item;
        }

        private void SelectHistory(History history)
        {
            this.SelectedHistory = history;
        }

        /// <summary>
        /// Info carries the page number chosen in the pagination control and is used directly as
        /// the 1-based AnnouncementIndex.
        /// </summary>
        private async void AnnouncementPageChanged(FunctionEventArgs<Int32> args)
        {
            AnnouncementIndex = args.Info;
            await GetAnnouncementsAsync();
        }

        /// <summary>
        /// Same checks as ForwardProxy; an HttpTunnel proxy is connected through
        /// ConnectHttpTunnelAsync, which replaces any running listener.
        /// </summary>
        private async void ConnectProxy()
        {
            if (SelectedProxy is null)
            {
                await _dialog.WarningAsync(L("Text.Proxy.Dialog.Connect.NoSelected.Title"), L("Text.Proxy.Dialog.Connect.NoSelected.Content"));
                return;
            }
            if (!await CheckBalanceAsync())
            {
                return;
            }

            switch (SelectedProxy.ProxyType)
            {
                case "HttpTunnel":
                    await ConnectHttpTunnelAsync(SelectedProxy);
                    break;
                case "HTTP":
                    break;
                case "HTTPS":
                    break;
                case "Socks4":
                    break;
                case "Socks5":
                    break;
            }
        }

        private void SetSystemProxy()
        {
            _systemProxy.SetProxy("127.0.0.1", LocalPort.Value, ProxyProtocolType.AllHttp);
            _systemProxy.SetProxyOverride(String.Join(";", _proxyOverride));
        }

        private void DisableSystemProxy()
        {
            _systemProxy.DisableAllProxy();
        }

        /// <summary>
        /// The prompt is prefilled with the current remark; a null reply ends the method, while an
        /// empty string is still sent to the server.
        /// </summary>
        private async void EditRemark()
        {
            if (SelectedHistory is null)
            {
                await _dialog.WarningAsync(L("Text.History.Dialog.Remark.Edit.NoSelected.Title"), L("Text.History.Dialog.Remark.Edit.NoSelected.Content"));
                return;
            }

            var remark = await _dialog.PromptAsync(L("Text.History.Dialog.Remark.Edit.Title"), L("Text.History.Dialog.Remark.Edit.Content"), SelectedHistory.Remark);
            if (remark is null)
            {
                return;
            }

            // The server's returned record updates the selected row in place; a null reply leaves
            // it unchanged and shows no message.
            var record = await _httpApi.EditRemarkAsync(SelectedHistory.Id, remark);
            if (record is null)
            {
                return;
            }

            SelectedHistory.Proxy = record.Proxy;
            SelectedHistory.Remark = record.Remark;
            MessageManager.Success(L("Text.History.Message.Remark.Save.Successfully"));
        }

        /// <summary>
        /// Proceeds only when connected, with a running listener, and after the user confirms; the
        /// native tunnel in LocalTunnels is left running, so a later connect to the same proxy can
        /// reuse it.
        /// </summary>
        private async void Disconnect()
        {
            if (IsConnected == false)
            {
                return;
            }
            if (ProxyListener?.IsRunning != true)
            {
                return;
            }
            if (await _dialog.ConfirmAsync(L("Text.Proxy.Dialog.Disconnect.Confirm.Title"), L("Text.Proxy.Dialog.Disconnect.Confirm.Content")) == false)
            {
                return;
            }

            try
            {
                // Exceptions from Dispose are swallowed; the finally block resets the connection
                // state and the system proxy either way.
                ProxyListener?.Dispose();
                MessageManager.Success(L("Text.Proxy.Message.Disconnect.Successfully"));
            }
            catch (Exception)
            {
            }
            finally
            {
                IsConnected = false;
                LocalAddress = String.Empty;
                LocalPort = null;
                DisableSystemProxy();
            }
        }

        private void CopyProxy()
        {
            if (SelectedProxy is not null)
            {
                // Clipboard access runs on the UI thread through the dispatcher; the copied text
                // is the proxy's string form.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Clipboard.SetText($"{SelectedProxy}");
                    MessageManager.Success(L("Text.Proxy.Message.Copy.Successfully"));
                });
            }
            else
            {
                MessageManager.Warning(L("Text.Proxy.Message.Copy.NoSelected"));
            }
        }

        private void ViewProxy()
        {
            if (SelectedProxy is null)
            {
                MessageManager.Warning(L("Text.Proxy.Message.View.NoSelected"));
                return;
            }
        }

        private async void ConnectHistory()
        {
            if (SelectedHistory is null)
            {
                await _dialog.WarningAsync(L("Text.History.Dialog.Connect.NoSelected.Title"), L("Text.History.Dialog.Connect.NoSelected.Content"));
                return;
            }
            if (SelectedHistory.Proxy.ProxyStatus != ProxyStatus.Online)
            {
                await _dialog.WarningAsync(L("Text.History.Dialog.Connect.NotOnline.Title"), L("Text.History.Dialog.Connect.NotOnline.Content"));
                return;
            }
            if (!await CheckBalanceAsync())
            {
                return;
            }

            switch (SelectedHistory.Proxy.ProxyType)
            {
                case "HttpTunnel":
                    await ConnectHttpTunnelAsync(SelectedHistory.Proxy);
                    break;
                case "HTTP":
                    break;
                case "HTTPS":
                    break;
                case "Socks4":
                    break;
                case "Socks5":
                    break;
            }
        }

        private void CopyHistory()
        {
            if (SelectedHistory is not null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Clipboard.SetText($"{SelectedHistory}");
                    MessageManager.Success(L("Text.History.Message.Copy.Successfully"));
                });
            }
            else
            {
                MessageManager.Warning(L("Text.History.Message.Copy.NoSelected"));
            }
        }

        private void ViewHistory()
        {
        }

        /// <summary>
        /// Shows the port forwarding list through a static DialogManager call rather than the
        /// injected instance.
        /// </summary>
        private async void ViewForwarding()
        {
            await DialogManager.ViewForwardingAsync(Forwardings);
        }

        /// <summary>
        /// Pauses the timer while both the source table and the bound list are emptied, then starts
        /// it, so the timer is running afterwards even if recording was off.
        /// </summary>
        private void ClearConnection()
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _connections.Clear();
            Connections.Clear();
            if (_timer.IsEnabled == false)
            {
                _timer.Start();
            }
        }

        private async void GetCustomer()
        {
            await GetMeAsync();
        }

        /// <summary>
        /// true starts the timer; false or null stops it. Reporter events keep updating the table
        /// either way, so only the on-screen list freezes.
        /// </summary>
        private void RecordConnection(Boolean? isRecord)
        {
            if (isRecord == true)
            {
                if (_timer.IsEnabled == false)
                {
                    _timer.Start();
                }
                return;
            }
            if (_timer.IsEnabled == true)
            {
                _timer.Stop();
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Order matters: settings load first because the HTTP API, forward ports and connect paths
        /// read Setting, and the saved filter loads before the first proxy fetch so page 1 already
        /// uses it.
        /// </summary>
        private async Task InitializeEnvironmentAsync()
        {
            await LoadSettingAsync();
            await EnableHttpApiAsync();
            await LoadProxyFilterAsync();
            await GetAnnouncementsAsync();
            await GetProxyListAsync();
            await GetHistoryListAsync();
            await GetMeAsync();
            GenerateForwardPort();
            GetCurrentTimeZone();
        }

        /// <summary>
        /// Refreshes the customer first; if that call returns null the previous Customer is kept.
        /// The balance must be strictly above zero, and the ?. makes a null Customer count as no
        /// balance, showing the warning.
        /// </summary>
        private async Task<bool> CheckBalanceAsync()
        {
            await GetMeAsync();
            if (Customer?.Balance > 0)
            {
                return true;
            }

            await _dialog.WarningAsync(L("Text.Proxy.Dialog.Balance.Insufficient.Title"), L("Text.Proxy.Dialog.Balance.Insufficient.Content"));
            return false;
        }

        /// <summary>
        /// Frees each in-use forwarding before clearing, then builds one free entry per port of the
        /// inclusive range; start 20000 and end 20004 give five entries, and a start above the end
        /// leaves the list empty. LAN access binds entries to all interfaces, otherwise to
        /// loopback.
        /// </summary>
        private void GenerateForwardPort()
        {
            for (Int32 i = Forwardings.Count - 1; i >= 0; i--)
            {
                if (Forwardings[i].Using)
                {
                    Forwardings[i].Free();
                }
            }
            Forwardings.Clear();
            for (Int32 port = Setting.ForwardPortStart; port <= Setting.ForwardPortEnd; port++)
            {
                Forwardings.Add(new PortForwarding
                {
                    Using = false,
                    Address = Setting.ForwardAllowLAN ? IPAddress.Any : IPAddress.Loopback,
                    Port = port,
                    Setting = Setting
                });
            }
        }

        /// <summary>
        /// Fills the bound TimeZone object in place rather than replacing it, creating it only when
        /// missing.
        /// </summary>
        private void GetCurrentTimeZone()
        {
            if(TimeZone is null)
            {
                TimeZone = new TimeZone();
            }

            var zone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(System.TimeZoneInfo.Local.Id);
            TimeZone.DisplayName = zone.DisplayName;
            // Uses the base offset, which ignores daylight saving, rounded by Convert.ToInt32 with
            // round-half-to-even, so +5:30 (5.5) becomes 6 and +4:30 (4.5) becomes 4.
            TimeZone.Offset = Convert.ToInt32(zone.BaseUtcOffset.TotalHours);
            TimeZone.StandardName = zone.StandardName;
            // If the local id has no Windows-to-IANA mapping, the raw local id is stored as the
            // IANA name.
            TimeZone.IanaName = TimeZoneConverter.TZConvert.TryWindowsToIana(System.TimeZoneInfo.Local.Id, out var tag) ? tag : System.TimeZoneInfo.Local.Id;
        }

        private async Task GetProxyListAsync()
        {
            // Converts the 1-based page into a skip count: page 2 skips 50 and takes 50.
            var items = await _httpApi.GetEffectiveProxyListAsync((ProxyIndex - 1) * MAX_RESULT_COUNT, MAX_RESULT_COUNT, ProxyRequest);
            // On a failed call the current page, page count and list all stay as they were.
            if (items is null)
            {
                return;
            }

            // Page count rounds up: 120 items over 50 per page give 2.4, so 3 pages; 0 items give
            // 0 pages.
            ProxyPages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(items.TotalCount) / MAX_RESULT_COUNT));
            Proxies.Clear();
            Proxies.AddRange(items.Items);
        }

        private async Task GetHistoryListAsync()
        {
            var items = await _httpApi.GetHistoryProxyListAsync((HistoryIndex - 1) * MAX_RESULT_COUNT, MAX_RESULT_COUNT, HistoryRequest);
            if (items is null)
            {
                return;
            }

            HistoryPages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(items.TotalCount) / MAX_RESULT_COUNT));
            Histories.Clear();
            Histories.AddRange(items.Items);
        }

        private async Task SaveProxyFilterAsync()
        {
            // Stores the whole filter as compact JSON through ApplicationManager under
            // PROXY_FILTER_FILE.
            await ApplicationManager.SaveProtectTextAsync(JsonConvert.SerializeObject(ProxyRequest, Formatting.None), PROXY_FILTER_FILE);
        }

        private async Task LoadSettingAsync()
        {
            // The handler is attached after the assignment, so loading itself neither triggers
            // OnSettingPropertyChanged nor saves.
            Setting = await AppSetting.LoadAsync();
            Setting.PropertyChanged += OnSettingPropertyChanged;
        }

        private async Task LoadProxyFilterAsync()
        {
            // Missing or empty stored text leaves the default filter in place.
            var request = await ApplicationManager.LoadProtectTextAsync(PROXY_FILTER_FILE);
            if (string.IsNullOrEmpty(request))
            {
                return;
            }
            ProxyRequest = JsonConvert.DeserializeObject<ProxyListRequest>(request);
        }

        private async Task GetMeAsync()
        {
            // A null reply keeps the previous customer; CheckTodayUsed runs on every fresh
            // customer, here and in RequestHttpTunnelTokenAsync.
            var customer = await _httpApi.GetMeAsync();
            if (customer is null)
            {
                return;
            }
            Customer = customer;
            Customer.CheckTodayUsed();
        }

        private async Task GetAnnouncementsAsync()
        {
            // Announcements page by 10: page 3 skips 20, and 25 announcements give 3 pages.
            var items = await _httpApi.GetAnnounceListAsync((AnnouncementIndex - 1) * 10, 10);
            if (items is null)
            {
                return;
            }

            AnnouncementPages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(items.TotalCount) / 10));
            Announcements.Clear();
            Announcements.AddRange(items.Items);
        }

        /// <summary>
        /// Besides the token the reply carries the updated customer, which replaces Customer; a
        /// null reply yields a null token and leaves Customer alone.
        /// </summary>
        private async Task<String> RequestHttpTunnelTokenAsync(Guid proxyId)
        {
            var result = await _httpApi.GetHttpTunnelTokenAsync(proxyId);
            if (result is null)
            {
                return null;
            }
            Customer = result.Customer;
            Customer.CheckTodayUsed();
            return result.Token;
        }

        /// <summary>
        /// Races StartAsync against a 15 second delay. If the start wins it is awaited so any
        /// exception it threw surfaces; if the delay wins the tunnel is stopped and
        /// TimeoutException is thrown. A returned tunnel may still be unconnected, which callers
        /// check.
        /// </summary>
        private async Task<LocalTunnel> StartLocalTunnelAsync(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            String dll = Is64BitProcess ? TUNNEL_DLL_X64 : TUNNEL_DLL_X32;
            String dllFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Thirdparties", dll);
            var tunnel = new LocalTunnel(dllFilePath, localEndPoint, remoteEndPoint);
            var startTask = tunnel.StartAsync();
            var delayTask = Task.Delay(TimeSpan.FromSeconds(15));
            if (startTask == await Task.WhenAny(startTask, delayTask))
            {
                await startTask;
            }
            else
            {
                await tunnel.StopAsync();
                throw new TimeoutException();
            }

            return tunnel;
        }

        /// <summary>
        /// Stops the tunnel for the endpoint but keeps its dictionary entry;
        /// ConnectLocalTunnelAsync later removes entries that are no longer connected.
        /// </summary>
        private async Task StopLocalTunnelAsync(IPEndPoint remoteEndPoint)
        {
            var remoteAddress = string.Format("{0}", remoteEndPoint);
            if (LocalTunnels.ContainsKey(remoteAddress))
            {
                await LocalTunnels[remoteAddress].StopAsync();
            }
        }

        private async Task<IPEndPoint> ConnectLocalTunnelAsync(Proxy proxy)
        {
            // HostAddress must be a literal IP address, since IPAddress.Parse throws on host
            // names; a missing port defaults to 80.
            var remoteEndPoint = new IPEndPoint(IPAddress.Parse(proxy.HostAddress), proxy.Port ?? 80);
            var remoteAddress = string.Format("{0}", remoteEndPoint);

            // At most one tunnel per remote endpoint: a connected one is reused with its original
            // local port, a disconnected one is stopped and dropped before a new one starts.
            if (LocalTunnels.ContainsKey(remoteAddress))
            {
                var existTunnel = LocalTunnels[remoteAddress];
                if (existTunnel.IsConnected)
                {
                    return existTunnel.LocalEndPoint;
                }
                await existTunnel.StopAsync();
                LocalTunnels.Remove(remoteAddress);
            }

            // Each new tunnel listens on loopback at a free port taken from 49452 to 49552, a
            // range apart from the random listener ports used in ConnectHttpTunnelAsync.
            var port = TcpHelper.GetAvailablePort(49452, 49552);
            var localEndPoint = new IPEndPoint(IPAddress.Loopback, port);
            try
            {
                var tunnel = await StartLocalTunnelAsync(localEndPoint, remoteEndPoint);
                // Only connected tunnels are stored; a timeout or an unconnected start returns
                // null, while other exceptions from starting reach the caller.
                if (tunnel.IsConnected)
                {
                    LocalTunnels.Add(remoteAddress, tunnel);
                    return tunnel.LocalEndPoint;
                }
            }
            catch (TimeoutException)
            {
            }
            /* Create Local Tunnel Failure */
            return null;
        }

        /// <summary>
        /// Gets a token, stops any running listener, picks the bind address and port, obtains a
        /// local tunnel endpoint, then starts a ProxyListener that sends traffic through that
        /// tunnel with the token. Any exception is swallowed, so failures show no message.
        /// </summary>
        private async Task ConnectHttpTunnelAsync(Proxy proxy)
        {
            try
            {
                var token = await RequestHttpTunnelTokenAsync(proxy.Id);
                if (String.IsNullOrEmpty(token))
                {
                    return;
                }
                // Cleared before the old listener is disposed, so the view does not show connected
                // while no listener runs; it turns true again only after the new listener reports
                // running.
                IsConnected = false;
                if (ProxyListener?.IsRunning == true)
                {
                    ProxyListener.Dispose();
                }
                var localAddress = IPAddress.Loopback;  
                var localPort = Setting.LocalPort;
                // The displayed address is loopback unless LAN access is allowed; then the
                // listener binds all interfaces and the view shows the first Ethernet IPv4
                // address, else the wireless one, else null.
                LocalAddress = $"{localAddress}";
                if (Setting.LocalAllowLAN)
                {
                    localAddress = IPAddress.Any;
                    LocalAddress = SystemManager.GetLocalIPv4(NetworkInterfaceType.Ethernet)
                        ?? SystemManager.GetLocalIPv4(NetworkInterfaceType.Wireless80211);
                }
                // Otherwise the fixed port from settings is used; random mode picks a free port
                // from 49252 to 49352.
                if (Setting.LocalPortOption == LocalPortOption.Random)
                {
                    localPort = TcpHelper.GetAvailablePort(49252, 49352);
                }
                // Set before the tunnel exists, so if the tunnel step fails LocalPort keeps this
                // value while IsConnected stays false.
                LocalPort = localPort;

                var localEndPoint = await ConnectLocalTunnelAsync(proxy);
                if (localEndPoint is null)
                {
                    return;
                }

                // The listener binds localAddress:localPort, enables authentication only for
                // AuthType.Password, and targets the loopback tunnel endpoint with the token.
                var configuration = new Configuration
                {
                    LocalEndPoint = new IPEndPoint(localAddress, localPort),
                    Authentication = new NetProxy.Configurations.Authentication
                    {
                        Enabled = Setting.AuthType == AuthType.Password,
                        Username = Setting.Username,
                        Password = Setting.Password
                    },
                    HttpTunnelConfig = new NetProxy.Configurations.HttpTunnelConfig
                    {
                        Host = localEndPoint.Address.ToString(),
                        Port = localEndPoint.Port,
                        Token = token
                    }
                };
                ProxyListener = new ProxyListener(configuration, _reporter);
                // StartNew completes once StartAsync has bound the port or failed to.
                await Task.Factory.StartNew(ProxyListener.StartAsync);
                // If the listener did not come up the method returns with IsConnected false and no
                // message.
                if (!ProxyListener.IsRunning)
                {
                    return;
                }
                IsConnected = true;
                ConnectedProxy = proxy;
                // The proxy list is fetched again only when the connected proxy is on the current
                // page; the history list is always fetched.
                if (Proxies.Any(x => x.RealAddress == proxy.RealAddress))
                {
                    await GetProxyListAsync();
                    await GetHistoryListAsync();
                }
                else
                {
                    await GetHistoryListAsync();
                }
                // Changes the system time zone only when the setting is on and the proxy names a
                // zone, then re-reads it for display.
                if (Setting.ChangeTimeZone && String.IsNullOrEmpty(proxy.TimeZone) == false)
                {
                    TimeZoneManager.ChangeTimeZone(proxy.TimeZone);
                    GetCurrentTimeZone();
                }
                if (Setting.EnableSystemProxy)
                {
                    SetSystemProxy();
                }
                MessageManager.Success(L("Text.Proxy.Message.Connect.Successfully", proxy.RealAddress));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same token and tunnel steps as ConnectHttpTunnelAsync, but the port entry starts its own
        /// relay; Using reports whether Forward succeeded, and the success dialog appears only
        /// then. Failures return silently and exceptions are not caught here.
        /// </summary>
        private async Task ForwardHttpTunnel(PortForwarding forwarding, Proxy proxy)
        {
            var token = await RequestHttpTunnelTokenAsync(proxy.Id);
            if (String.IsNullOrEmpty(token))
            {
                return;
            }

            var localEndPoint = await ConnectLocalTunnelAsync(proxy);
            if (localEndPoint is null)
            {
                return;
            }
            forwarding.Forward(token, proxy, localEndPoint, _reporter);
            if (!forwarding.Using)
            {
                return;
            }
            await _dialog.SuccessAsync(L("Text.Proxy.Dialog.Forward.Success.Title"), L("Text.Proxy.Dialog.Forward.Success.Content"));
        }

        /// <summary>
        /// The client's port is looked up as a local port, which names the owning process when the
        /// client runs on this machine; non-IP endpoints and lookup errors give 0, meaning unknown.
        /// </summary>
        private Int32 GetPidByRemoteEndPoint(EndPoint endPoint)
        {
            try
            {
                if (endPoint is IPEndPoint point)
                {
                    return TcpHelper.GetProcessIdByLocalPort(point.AddressFamily, point.Port);
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Duration uses hh, which formats only the Hours component, so 26 hours show as 02:00:00.
        /// Byte counts are humanized, e.g. 1536 bytes as 1.5 KB, and the proxy type shows its enum
        /// name.
        /// </summary>
        private Connection GetConnection(Int32 hashCode, ConnectionDetail detail)
        {
            var connection = new Connection
            {
                HashCode = hashCode,
                Destination = $"{detail.TargetHost}:{detail.TargetPort}",
                Duration = $"{(DateTime.Now - detail.AcceptedTime):hh\\:mm\\:ss}",
                Sent = $"{detail.SentBytes.Bytes().Humanize()}",
                Received = $"{detail.ReceivedBytes.Bytes().Humanize()}",
                Proxy = Enum.GetName(typeof(ProxyType), detail.ProxyType)
            };

            // A pid of 0 is not cached, so the lookup repeats on each tick until a process is
            // found; a null application info below is likewise retried.
            if (_pids.ContainsKey(hashCode) == false)
            {
                var pid = GetPidByRemoteEndPoint(detail.RemoteEndPoint);
                if (pid == 0)
                {
                    return connection;
                }
                _pids.Add(hashCode, pid);
            }
            var remotePid = _pids[hashCode];
            if (_apps.ContainsKey(remotePid) == false)
            {
                var app = SystemManager.GetApplicationInfo(remotePid);
                if (app is null)
                {
                    return connection;
                }
                _apps.Add(remotePid, app);
            }
            connection.Application = _apps[remotePid].Name;
            return connection;
        }

        /// <summary>
        /// Enabling always disposes and recreates the server so address or port changes apply;
        /// RunAsync runs on a pool task that is not awaited, so this method completes at once.
        /// Disabling disposes the server but keeps the reference.
        /// </summary>
        private async Task EnableHttpApiAsync()
        {
            if (Setting.EnableHttpApi)
            {
                WebServer?.Dispose();
                WebServer = CreateWebServer();
                _ = Task.Run(async () => await WebServer.RunAsync());
            }
            else
            {
                WebServer?.Dispose();
            }
            await Task.CompletedTask;
        }

        private WebServer CreateWebServer()
        {
            var url = $"http://{Setting.HttpApiAddress}:{Setting.HttpApiPort}/";
            // Controller routes live under /api and share a local session manager.
            var server = new WebServer(x => x.WithUrlPrefix(url).WithMode(HttpListenerMode.EmbedIO))
                .WithLocalSessionManager()
                .WithWebApi("/api", x => x.WithController<ProxyController>());
            // Sets the status code first, then writes an ApiResult failure body for 404 and hands
            // every other status to EmbedIO's default handler.
            server.HandleHttpException(async (context, exception) =>
            {
                context.Response.StatusCode = exception.StatusCode;
                if (exception.StatusCode == 404)
                {
                    await context.SendDataAsync(ApiResult.Fail("Error"));
                }
                else
                {
                    await HttpExceptionHandler.Default(context, exception);
                }
            });
            return server;
        }
        #endregion
    }
}
