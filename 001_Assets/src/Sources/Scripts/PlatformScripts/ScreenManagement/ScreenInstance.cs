/*
 * Holds the scene names that make up one screen (logic, shared, environment, child environment)
 * plus a merge flag and parameters. ScreenInstance is the IVisualItem that the screen stack holds,
 * and its show and destroy hooks do nothing.
 */
using Common;

namespace GameGUI.ScreenManagement
{
    public class ScreenInstanceData
    {
        public string logicScene { get; set; }
        public string sharedScene { get; set; }
        public string environmentScene { get; set; }
        public string childEnvironmentScene { get; set; }
        public bool mergeEnvironmentScenes { get; set; }
        public string[] parameters { get; set; }
    }
    
    public class ScreenInstance : ScreenInstanceData, IVisualItem
    {
        public void showVisualItem()
        {
        }

        public void destroyVisualItem()
        {
        }
    }
}
