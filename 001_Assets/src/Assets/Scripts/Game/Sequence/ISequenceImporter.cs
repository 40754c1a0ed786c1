/*
 * Loads cutscene sequences from one file, from a folder with an index file, or from a node graph
 * model, and can fill an optional map from int node key to sequence. A named variant returns
 * NamedCutsceneSequence items, and setLoadedFilesLog toggles logging of loaded files.
 */
using System.Collections.Generic;

namespace Game.Sequences {
    public interface ISequenceImporter {
        List<CutsceneSequence> load(
            string fileName, Dictionary<int, CutsceneSequence> nodeToSequence = null
        );

        List<CutsceneSequence> loadSequences(
            string baseFolderPath = "", string indexFileName = ""
        );

        List<CutsceneSequence> getSequences(
            GraphEditor.NodeSequenceModel model,
            Dictionary<int, CutsceneSequence> nodeToSequence = null
        );

        List<NamedCutsceneSequence> loadNamedSequences(
            string baseFolderPath, string indexFileName
        );

        void setLoadedFilesLog(bool logLoadedFiles);
    }
}
