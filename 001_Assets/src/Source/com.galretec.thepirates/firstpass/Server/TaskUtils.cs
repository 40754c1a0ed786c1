/*
 * Helpers for resource syncing: mapping server paths to local folders, filling missing checksums
 * from bundled data, and picking the folders to download while recording each server revision as
 * the local one.
 */
using System;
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
                // The first key, in dictionary enumeration order, that prefixes the path wins. The
                // key and the one character after it are replaced by the folder value: key "res"
                // with value "Data/" turns "res/a.png" into "Data/a.png". A path with no matching
                // key comes back unchanged.
                if (serverPath.StartsWith(pair.Key))
                {
                    string prefix = serverPath.Substring((pair.Key).Length + 1);
                    result = pair.Value + prefix;
                    break;
                }
            }

            return result;
        }

        // контрольные суммы, которых сервер не дал, берутся у данных, лежащих в сборке
        public static void completeWithDataFromBundle(Dictionary<string, string> checksums, Dictionary<string, string> bundleResources, IEnumerable<string> folders)
        {
            foreach (string folder in folders)
            {
                string checksum;
                // Checksums the server already gave are never overwritten, and a folder missing
                // from both dictionaries stays missing.
                if (!checksums.ContainsKey(folder) && bundleResources.TryGetValue(folder, out checksum))
                {
                    checksums[folder] = checksum;
                }
            }
        }

        // задачи скачивания: ревизия на сервере не та, что скачана, или файла нет / он испорчен
        public static List<BulkDownloaderTask> buildFromDataAndMeta(Dictionary<string, string> revisions, Dictionary<string, string> checksums,
            Dictionary<string, string> localRevisions, IEnumerable<string> folders, Func<BulkDownloaderTask, bool> needsDownload)
        {
            var tasks = new List<BulkDownloaderTask>();

            foreach (string folder in folders)
            {
                // Every folder must be a key in revisions. checksum and localRevision stay null
                // when absent, and a non-numeric revision gives fileRevision 0.
                string revision = revisions[folder];
                string checksum, localRevision;
                int fileRevision;
                checksums.TryGetValue(folder, out checksum);
                localRevisions.TryGetValue(folder, out localRevision);
                int.TryParse(revision, out fileRevision);

                var task = new BulkDownloaderTask { fileName = folder, fileRevision = fileRevision, fileChecksum = checksum };
                // A folder with no local revision always differs from the server's, so it is
                // queued; a matching revision is queued only if needsDownload asks for it.
                if (localRevision != revision || needsDownload(task))
                {
                    tasks.Add(task);
                }
                // Updated whether or not a task was queued, so the caller's localRevisions holds
                // the server revisions before any download has run.
                localRevisions[folder] = revision;
            }

            return tasks;
        }
    }
}
