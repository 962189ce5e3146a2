/*
 * Shared client types: the server and client delays, request actions and connection states, plus
 * the delegate signatures for function-call events, which return a response, and for status
 * changes.
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;
using Serilog;
using Serilog.Events;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.WWH.Client.Resources.Models;

namespace JALVIVIK.WWH.Client
{
    public struct HeartbeatDelay
    {
        /// <summary>
        /// Each command's request timeout is this value plus its addDelay, e.g. 30000 + 20000 =
        /// 50000 ms.
        /// </summary>
        public int ServerDelay;
        public int ClientDelay;
    }

    public enum WWHRequestAction
    {
        NothingToDo,
        SetNewDelays,
        Init,
        CallFunction
    }

    public enum WWHStatus
    {
        Offline,
        Initializing,
        Online
    }

    public delegate JsonRpcFunctionResponse WWHJsonRpcCallbackEventHandler(WWHFunctionEventArg arg);

    public delegate void WWHStatusChangedEventHandler(WWHStatusChangedEventArg arg);
}
