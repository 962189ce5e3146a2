/*
 * Pushes a setCurrentUpdateStatus call with ?push=1; the body is concatenated, e.g. status 2 and
 * progress 50 end in "currentStatus":2,"progress":50}].
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;

namespace JALVIVIK.WWH.Client.Commands
{
    public class SetCurrentUpdateStatusCommand : WWHClientCommand
    {
        public SetCurrentUpdateStatusCommand(SessionContext context, int currentStatus, int progress)
        {
            this.context = context;
            queryString = "?push=1";
            clientResponse = "[{\"action\":\"call\",\"function\":\"setCurrentUpdateStatus\",\"currentStatus\":" + currentStatus + ",\"progress\":" + progress + "}]";
        }
    }
}
