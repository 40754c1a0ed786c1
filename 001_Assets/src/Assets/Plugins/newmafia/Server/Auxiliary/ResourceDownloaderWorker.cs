/*
 * Converts between a plain-text file list and BulkDownloaderTask lists. deserialize ignores the
 * first line and reads each later line as "name revision size", keeping only names that start with
 * '/'. serialize writes two blank lines and then one such line per task. BulkDownloaderTaskFilter
 * selects tasks by predicate or path prefix and keeps list order.
 */
using System.Collections.Generic;
using System.Text;

namespace Server.Auxiliary
{
    /// <summary>
    /// One file entry; the parser fills only name, revision and size, leaving directory and
    /// checksum at their defaults.
    /// </summary>
    public class BulkDownloaderTask
    {
        public string fileName;
        public string serverBaseDirectory;
        public int fileRevision;
        public int fileSize;
        public string fileChecksum;

        public BulkDownloaderTask()
        {}
        
        /// <summary>
        /// Field-by-field copy; the string fields refer to the same strings as the source.
        /// </summary>
        public BulkDownloaderTask(BulkDownloaderTask task)
        {
            fileName            = task.fileName;
            serverBaseDirectory = task.serverBaseDirectory;
            fileRevision        = task.fileRevision;
            fileSize            = task.fileSize;
            fileChecksum        = task.fileChecksum;
        }
    }
    
    public class BulkDownloaderTaskParser
    {
        /// <summary>
        /// Example: "\n/data/a.bin 12 3400" yields name "/data/a.bin", revision 12, size 3400.
        /// Parsing stops when no space follows the current line start, and int.Parse throws
        /// FormatException on a non-numeric field.
        /// </summary>
        public static List<BulkDownloaderTask> deserialize(string text)
        {
            var list = new List<BulkDownloaderTask>();

            var fileNameStart = text.IndexOf('\n');

            while (fileNameStart != -1)
            {
                var revisionStart = text.IndexOf(' ', fileNameStart);
                
                if (revisionStart == -1)
                {
                    break;
                }

                var fileName = text.Substring(fileNameStart + 1, revisionStart - fileNameStart - 1);

                // Moves to the next line start before the '/' check, so skipped lines still
                // advance the scan.
                fileNameStart = text.IndexOf('\n', fileNameStart += 1);

                // Lines whose name does not start with '/', including the blank lines written by
                // serialize, are dropped.
                if (fileName[0] != '/')
                {
                    continue;
                }

                var nextParam = text.IndexOf(' ', revisionStart + 1);
                var fileRevision = int.Parse(text.Substring(revisionStart + 1, nextParam - revisionStart));

                // A last line without a trailing newline takes its size from the rest of the text.
                var lastParamStart = fileNameStart == -1 ? text.Length : fileNameStart;
                var fileSize = int.Parse(text.Substring(nextParam + 1, lastParamStart - nextParam - 1));

                var task = new BulkDownloaderTask
                {
                    fileName = fileName,
                    fileRevision = fileRevision,
                    fileSize = fileSize
                };
                
                list.Add(task);
            }

            return list;
        }

        static string serializeTask(BulkDownloaderTask task)
        {
             // Writes the same three space-separated fields that deserialize reads back.
             return string.Format("{0} {1} {2}", task.fileName, task.fileRevision, task.fileSize);
        }

        public static string serialize(List<BulkDownloaderTask> filesList)
        {
            var sb = new StringBuilder();

            // deserialize skips both leading blank lines: the first is consumed as the ignored
            // opening line and the second fails the '/' check.
            sb.AppendLine();
            sb.AppendLine();

            for (int i = 0; i < filesList.Count; i++)
            {
                var task = filesList[i];
                sb.AppendLine(serializeTask(task));
                
            }

            return sb.ToString();
        }
    }

    public static class BulkDownloaderTaskFilter
    {
        public static List<BulkDownloaderTask> filterStartWith(List<BulkDownloaderTask> tasks, string pathStartsWith)
        {
            // Prefix match against fileName.
            return filter(tasks, (task) => task.fileName.StartsWith(pathStartsWith));
        }

        public static BulkDownloaderTask first(List<BulkDownloaderTask> tasks, System.Func<BulkDownloaderTask, bool> predicate)
        {
            // Returns null when no task matches.
            return tasks.Find(task => predicate(task));
        }

        /// <summary>
        /// Returns a new list, leaving the input unchanged.
        /// </summary>
        public static List<BulkDownloaderTask> filter(List<BulkDownloaderTask> tasks, System.Func<BulkDownloaderTask, bool> predicate)
        {
            var result = new List<BulkDownloaderTask>();
            
            for (int i = 0; i < tasks.Count; i++)
            {
                var task = tasks[i];
                if (!predicate(task))
                {
                    continue;
                }
                
                result.Add(task);
            }

            return result;
        }
    }
}
