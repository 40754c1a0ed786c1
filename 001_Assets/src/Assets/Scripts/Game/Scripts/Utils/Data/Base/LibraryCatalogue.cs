/*
 * Holds the directory name that DirectoryLibrary reads its per-entry files from.
 */
namespace Game
{
    public class LibraryCatalogue
    {
        public string dir;
    }
}
