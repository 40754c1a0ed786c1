/*
 * Holds one file to verify: its path and the checksum it is expected to have.
 */
namespace Server.Auxiliary
{
    public class ResourceVerifierTask
    {
        public string fileName;

        public string fileChecksum;

        public ResourceVerifierTask(string fileName, string fileChecksum)
        {
            this.fileName = fileName;
            this.fileChecksum = fileChecksum;
        }
    }
}
