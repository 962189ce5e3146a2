using JALVIVIK.WWH.Client;
using JALVIVIK.WWH.Client.Commands;
using System.Collections.Generic;

namespace JALVIVIK.WWH.Client.Commands
{
    /// <summary>
    /// Builds a JSON array body by hand, one object per non-null response, sent with no query
    /// string.
    /// </summary>
    public class JsonRpcAckCommand : WWHClientCommand
    {
        private List<JsonRpcFunctionResponse> functionResponses;
        public JsonRpcAckCommand(SessionContext context, List<JsonRpcFunctionResponse> functionResponses)
        {
            this.context = context;
            this.functionResponses = functionResponses;

            // An empty or all-null list still yields "[]", which Execute posts because it is not
            // an empty string.
            clientResponse = "[";

            bool isFirst = true;
            foreach (JsonRpcFunctionResponse response in functionResponses)
            {
                if (response != null)
                {
                    // The comma goes before every entry but the first one written, so skipped
                    // nulls leave no stray commas.
                    if (!isFirst)
                    {
                        clientResponse += ",";
                    }
                    // Only double quotes are escaped here; backslashes and control characters in
                    // the result pass through unchanged, and Key and action are inserted without
                    // any escaping.
                    string _result = response.JsonResponse.Replace("\"", "\\\"");
                    clientResponse += "{\"key\":\"" + response.Key + "\",\"result\":\"" + _result + "\",\"error\":null,\"action\":\"" + response.action + "\",\"val1\":\"\"  }";
                    isFirst = false;
                }
            }

            clientResponse += "]";

        }
    }
}
