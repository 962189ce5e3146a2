/*
 * Holds one error for the user: its rank, source, text, raise time and expiry; a MinValue expiry
 * counts as already expired.
 */
using System;
using JALVIVIK.VPN.Client.UserInterface.Models;

namespace JALVIVIK.VPN.Client.UserInterface.ViewHelpers
{
    public class ClientError
    {
        public ClientErrorPriority Priority { get; set; }
        public ClientErrorType Type { get; set; }
        public string Message { get; set; } = "";
        public DateTime Date { get; set; } = DateTime.MinValue;
        public DateTime Expiration { get; set; } = DateTime.MinValue;
    }
}
