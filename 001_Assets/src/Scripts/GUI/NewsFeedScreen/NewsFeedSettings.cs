/*
 * Reads news_feed.json from writable storage when an instance is built, parses it into a
 * dictionary and maps that onto the nested NewsFeedData classes. Types are keyed by news type, and
 * each holds subtypes keyed by subtype with a title, short message, lifetime and default image.
 * NewsFeedModel looks entries up by an event's type and subtype strings.
 */
using System.Collections.Generic;
using Common;
using Core;

namespace Game.NewsFeed {
    public class NewsFeedSettings {
        public const string FilePath = "news_feed.json";
        public readonly NewsFeedData Data = new NewsFeedData();

        public NewsFeedSettings(ILog log, IWritableStorage storage, IJsonToDictionary jsonToDict) {
            string text = storage.readText(FilePath);
            Dictionary<string, object> tree = jsonToDict.parse(text, false);
            // The parsed object replaces the empty NewsFeedData created by the field initializer.
            Data = MergeObjectUtility.asObject<NewsFeedData>(tree);
        }

        public class NewsFeedData {
            public NewsFeedDataSettings settings;
        }

        public class NewsFeedDataSettings {
            public Dictionary<string, NewsFeedDataType> types;
        }

        public class NewsFeedDataType {
            public Dictionary<string, NewsFeedDataSubtype> subtypes;
        }

        public class NewsFeedDataSubtype {
            public string title_l10n;
            public string short_message_l10n;
            public int lifetime;
            public string default_img;
        }
    }
}
