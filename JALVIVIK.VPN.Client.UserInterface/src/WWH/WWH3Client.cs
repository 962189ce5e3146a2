using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using Serilog;

namespace JALVIVIK.WWH3.Client;

/// <summary>
/// Runs one action the server asked for; null when the client has no place for it.
/// </summary>
public delegate WwhActionResultDto? WwhActionEventHandler(HeartbeatParameterDto action);

/// <summary>
/// The WWH3 protocol client the UI uses when the legacy protocol is off: a heartbeat loop on its
/// own task that reports the connection status and hands the server's actions to the host.
/// </summary>
public class WWH3Client
{
    private static ILogger log = Log.ForContext<WWH3Client>();

    private readonly IWwhApi _wwhApi;
    private CancellationTokenSource? _stop;
    private Task? _loop;

    public WWH3Client(IWwhApi wwhApi)
    {
        _wwhApi = wwhApi;
    }

    public bool IsOnline { get; private set; }

    public WwhError CurrentError { get; private set; }

    /// <summary>
    /// Raised on every heartbeat result and failure, also when the status stays the same.
    /// </summary>
    public event EventHandler<bool>? OnStatusChanged;

    public event WwhActionEventHandler? OnAction;

    public IWwhApi Api => _wwhApi;

    public void StartHeartbeat()
    {
        StopHeartbeat();
        _stop = new CancellationTokenSource();
        var stop = _stop.Token;
        _loop = Task.Run(() => HeartbeatLoop(stop));
    }

    public void StopHeartbeat()
    {
        if (_stop == null)
        {
            return;
        }
        _stop.Cancel();
        try
        {
            _loop?.Wait(5000);
        }
        catch (AggregateException)
        {
        }
        _stop = null;
        IsOnline = false;
    }

    /// <summary>
    /// Fetches the heartbeat settings whenever it comes online; after RetryBeforeWait failures in
    /// a row it waits WaitingPeriod seconds before trying again.
    /// </summary>
    private async Task HeartbeatLoop(CancellationToken stop)
    {
        var config = new WwhConfigDto();
        var failures = 0;
        while (!stop.IsCancellationRequested)
        {
            try
            {
                if (!IsOnline)
                {
                    config = await _wwhApi.GetConfigAsync<WwhConfigDto>(ConfigEndpoint.WwhConfig);
                    UpdateStatus(true, WwhError.WWHOK);
                }
                var result = await _wwhApi.HeartbeatAsync(config.ServerDelay, stop);
                failures = 0;
                UpdateStatus(true, WwhError.WWHOK);
                foreach (var task in result.Tasks ?? new List<HeartbeatTaskDto>())
                {
                    await DispatchAsync(task);
                }
            }
            catch (Exception e) when (!stop.IsCancellationRequested)
            {
                log.Warning("WWH heartbeat failed: " + e.Message);
                UpdateStatus(false, ToWwhError(e));
                var wait = ++failures >= config.RetryBeforeWait ? config.WaitingPeriod : 1;
                failures = failures >= config.RetryBeforeWait ? 0 : failures;
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(wait), stop);
                }
                catch (TaskCanceledException)
                {
                }
            }
            catch (Exception)
            {
                // Stopped while a request was open.
            }
        }
    }

    private void UpdateStatus(bool online, WwhError error)
    {
        IsOnline = online;
        CurrentError = error;
        OnStatusChanged?.Invoke(this, online);
    }

    /// <summary>
    /// Every action is answered: with the host's result, or as failed when nothing handles it.
    /// </summary>
    private async Task DispatchAsync(HeartbeatTaskDto task)
    {
        var action = task.Parameter ?? new HeartbeatParameterDto();
        WwhActionResultDto? result = null;
        if (task.Type == WwhParameterAction.Type())
        {
            result = OnAction?.Invoke(action);
        }
        log.Information("WWH task " + task.Type + " " + action.Action + ": " + (result?.Status.ToString() ?? "unsupported"));
        await _wwhApi.SendActionResultAsync(result ?? new WwhActionResultDto { Id = action.ActionId, Status = WwhActionStatus.Failed, Data = "unsupported" });
    }

    public static WwhError ToWwhError(Exception e)
    {
        if (e is WwhServerException serverException)
        {
            return serverException.StatusCode switch
            {
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => WwhError.AUTH_FAILED,
                HttpStatusCode.ProxyAuthenticationRequired => WwhError.PROXY_NEGOTIATION_ERROR,
                _ => WwhError.WWH_SERVER_ERROR,
            };
        }
        if (e is TaskCanceledException)
        {
            return WwhError.CONNECT_TIMEOUT;
        }
        // Mono's handler fails with the socket's error, the framework's with a WebException.
        if ((e.InnerException ?? e) is SocketException socketException)
        {
            return socketException.SocketErrorCode switch
            {
                SocketError.HostNotFound or SocketError.NoData or SocketError.TryAgain => WwhError.DNS_FAILED,
                SocketError.TimedOut => WwhError.CONNECT_TIMEOUT,
                _ => WwhError.CONNECT_FAILED,
            };
        }
        return (e.InnerException as WebException ?? e as WebException)?.Status switch
        {
            WebExceptionStatus.NameResolutionFailure => WwhError.DNS_FAILED,
            WebExceptionStatus.ProxyNameResolutionFailure => WwhError.PROXY_DNS_FAILED,
            WebExceptionStatus.ConnectFailure => WwhError.CONNECT_FAILED,
            WebExceptionStatus.Timeout => WwhError.CONNECT_TIMEOUT,
            WebExceptionStatus.TrustFailure => WwhError.TRUST_FAILURE,
            WebExceptionStatus.SecureChannelFailure => WwhError.SSL_CONNECTION,
            _ => WwhError.WWH_SERVER_ERROR,
        };
    }
}
