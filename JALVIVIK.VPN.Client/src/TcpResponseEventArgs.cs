/*
 * Event argument that carries one text message, with a matching handler delegate that receives the
 * sender and this argument.
 */
using System;

namespace JALVIVIK.VPN.Client
{
    public delegate void TcpResponseEventHandler(Object sender, TcpResponseEventArgs e);

    public class TcpResponseEventArgs : EventArgs
    {
        public String MessageText;

        public TcpResponseEventArgs(String strNewTcpResponseText)
        {
            MessageText = strNewTcpResponseText;
        }
    }
}
