/*
 * Posts a caller-supplied payload with ?push=1; an empty payload is replaced by "[]" when Execute
 * runs.
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;

namespace JALVIVIK.WWH.Client.Commands
{
    public class PushCommand : WWHClientCommand
    {
        public PushCommand(SessionContext context, string payload)
        {
            this.context = context;
            queryString = "?push=1";
            clientResponse = payload;
        }
    }
}
