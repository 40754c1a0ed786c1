using System.Collections.Generic;

namespace Server.Auxiliary
{
    public static class TaskUtils
    {
        public static string transformToLocalPath(string serverPath, Dictionary<string, string> resourcesBaseFolders)
        {
            string result = serverPath;

            foreach (KeyValuePair<string, string> pair in resourcesBaseFolders)
            {
                if (serverPath.StartsWith(pair.Key))
                {
                    string prefix = serverPath.Substring((pair.Key).Length + 1);
                    result = pair.Value + prefix;
                    break;
                }
            }

            return result;
        }
    }
}
