/*
 * Parses a text listing of server files, one per line, into verification tasks whose paths are
 * mapped to local folders by TaskUtils.transformToLocalPath.
 */
using Core;
using System.Collections.Generic;

namespace Server.Auxiliary
{
    public class ResourceVerifierTaskParser
    {
        public static List<ResourceVerifierTask> deserialize(ISettings settings, string text)
        {
            string[] separator = { "\r\n", "\n" };
            string[] lines = text.Split(separator, System.StringSplitOptions.None);
            Dictionary<string, string> resourcesBaseFolders = settings.serverConfigurations.resourcesBaseFolders;
            List<ResourceVerifierTask> result = new List<ResourceVerifierTask>();

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                // Splits into at most three parts: path, checksum and any remaining text, which is
                // ignored. A line "a b" gives path a and checksum b; empty lines and lines without
                // a space are skipped.
                string[] parts = line.Split(new char[] { ' ' }, 3);

                if (parts.Length < 2)
                {
                    continue;
                }

                string localPath = TaskUtils.transformToLocalPath(parts[0], resourcesBaseFolders);
                ResourceVerifierTask task = new ResourceVerifierTask(localPath, parts[1]);
                result.Add(task);
            }

            return result;
        }
    }
}
