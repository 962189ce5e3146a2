/*
 * Event argument that carries one ErrorType, set by the constructor and read back through the
 * Error property.
 */
using System;

namespace JALVIVIK.VPN.Client
{
    public class VPNErrorArg : EventArgs
    {
        private ErrorType error;

        public VPNErrorArg(ErrorType error)
        {
            this.error = error;
        }

        public ErrorType Error
        {
            get
            {
                return error;
            }
        }
    }
}
