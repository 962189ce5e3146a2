/*
 * Posts the given init response text as the body to the bare server address; an empty string is
 * sent as "[]".
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;

namespace JALVIVIK.WWH.Client.Commands
{
    public class InitAckCommand : WWHClientCommand
    {
        public InitAckCommand(SessionContext context, string initResponse)
        {
            this.context = context;
            this.clientResponse = initResponse;
        }
    }
}
