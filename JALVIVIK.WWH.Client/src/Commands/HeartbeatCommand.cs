/*
 * Heartbeat request: posts the default "[]" body to the bare server address, with the base
 * 20-second extra timeout.
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;

namespace JALVIVIK.WWH.Client.Commands
{
    public class HeartbeatCommand : WWHClientCommand
    {
        public HeartbeatCommand(SessionContext context)
        {
            this.context = context;
        }
    }
}
