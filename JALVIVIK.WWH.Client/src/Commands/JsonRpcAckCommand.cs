/*
 * Acknowledges executed remote calls by building a JSON array body, one object per non-null
 * response with its key, result and action, and posting it to the bare server address.
 */
using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JALVIVIK.WWH.Client.Commands
{
    public class JsonRpcAckCommand : WWHClientCommand
    {
        private List<JsonRpcFunctionResponse> functionResponses;
        public JsonRpcAckCommand(SessionContext context, List<JsonRpcFunctionResponse> functionResponses)
        {
            this.context = context;
            this.functionResponses = functionResponses;

            clientResponse = "[";

            // isFirst puts commas only between written objects, so skipped nulls leave no stray
            // separators; an empty or all-null list gives "[]".
            bool isFirst = true;
            foreach (JsonRpcFunctionResponse response in functionResponses)
            {
                if (response != null)
                {
                    if (!isFirst)
                    {
                        clientResponse += ",";
                    }
                    // Result, key and action are written as JSON strings, with quotes, backslashes
                    // and control characters escaped.
                    clientResponse += "{\"key\":" + JsonConvert.ToString(response.Key) + ",\"result\":" + JsonConvert.ToString(response.JsonResponse) + ",\"error\":null,\"action\":" + JsonConvert.ToString(response.action) + ",\"val1\":\"\"  }";
                    isFirst = false;
                }
            }

            clientResponse += "]";

        }
    }
}
