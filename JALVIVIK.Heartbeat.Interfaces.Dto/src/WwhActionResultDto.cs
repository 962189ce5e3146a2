using System;

namespace JALVIVIK.Heartbeat.Interfaces.Dto
{
    /// <summary>
    /// Sent as numbers, so member order is part of the contract.
    /// </summary>
    public enum WwhActionStatus
    {
        Sent,
        Executing,
        Successful,
        Failed
    }

    /// <summary>
    /// Data is untyped; convert it by JSON round-trip as with the other payloads.
    /// </summary>
    public class WwhActionResultDto
    {
        public Guid Id { get; set; }
        public WwhActionStatus Status { get; set; }
        public Object Data { get; set; }
    }
}
