/*
 * Reads autolevel.json from writable storage into a dictionary at construction; maxLevel is its
 * entry count, or 0 when parsing yields null.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

namespace Game
{
    public class LevelsSettings
    {
        public const string FilePath = "autolevel.json";

        public readonly Dictionary<string, object> Data = new Dictionary<string, object>();

        public LevelsSettings(ILog log, IWritableStorage storage, IJsonToDictionary jsonToDict)
        {
            var dataStr = storage.readText(FilePath);
            Data = jsonToDict.parse(dataStr);
        }

        public int maxLevel => Data != null ? Data.Count : 0;
    }
}
