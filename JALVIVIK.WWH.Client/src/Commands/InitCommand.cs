/*
 * Starts a session by posting "[]" with ?init=1, allowing 10 seconds beyond the server delay
 * instead of 20.
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;

namespace JALVIVIK.WWH.Client.Commands
{
    public class InitCommand : WWHClientCommand
    {
        public InitCommand(SessionContext context)
        {
            this.context = context;
            queryString = "?init=1";
            addDelay = 10000;
        }
    }
}
