/*
 * Carries the result of one server request: the events it returned and, when it failed, an error
 * flag and its type.
 */
using System.Collections.Generic;

namespace Server
{
    public class ServerAnswer
    {
        public bool error;

        public string errorType;

        public List<object> eventList;

        public ServerAnswer(List<object> eventsList, bool isError = false, string errorType = null)
        {
            error = isError;
            this.errorType = errorType;
            eventList = eventsList;
        }
    }
}
