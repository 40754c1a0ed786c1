#region Using Directives

using System.Collections.Generic;

using Core;

using Data.GameObjects;

using Game.Auxiliary;
using Game.Requirements;
using Game.TreasureHunt.Event;

using Platform;
using Platform.Storage;

#endregion

namespace Game.TreasureHunt.Event {
    #region Registration and Catalogue
    /// <summary>
    /// Регистрация системы сервисов.
    /// </summary>
    /// <seealso cref="Core.IServiceInitializer" />
    /// <created>13.10.2017</created>
    /// <changed>13.10.2017</changed>
    public class TreasureHuntEventLibraryServiceInitializer : IServiceInitializer {
        public void registerServices(IIoC ioc) {
            // Registered under the generic ISimpleLibrary interface. TreasureHuntModel resolves
            // the templates lazily by this same interface type, so the key must stay as it is.
            ioc.register<ISimpleLibrary<TreasureHuntEventTemplate>, TreasureHuntEventLibrary>();
        }
    }

    /// <summary>
    /// Каталог констант, НЕОБХОДИМЫХ в код. Остальное уносится в конфиги.
    /// </summary>
    /// <created>13.10.2017</created>
    /// <changed>13.10.2017</changed>
    public class TreasureHuntCatalogue : LibraryCatalogue {
        /// <summary>
        /// Read from the catalogue config along with the templates.
        /// </summary>
        public int log_step;
        public int max_log_size;
    }
    #endregion

    #region Library
    /// <summary>
    /// Библиотека, хранящая шаблоны событий Охоты за сокровищами.
    /// Библиотека обновляется. Вызывать из configs.json libraries_update
    /// </summary>
    /// <created>13.10.2017</created>
    /// <changed>13.10.2017</changed>
    public class TreasureHuntEventLibrary : DirectoryLibrary<TreasureHuntEventTemplate, TreasureHuntCatalogue> {
        #region Constants and Static Variables
        /// <summary>
        /// The templates are loaded from this file name, which is handed to the base library.
        /// </summary>
        private const string TemplatesFilePath = "treasure_hunts.json";
        #endregion

        public TreasureHuntEventLibrary(ILog log,
                                        Platform.Storage.ISimpleDiskStorage simpleStorage,
                                        IWritableStorage writableStorage)
            : base(log,
                   simpleStorage,
                   writableStorage,
                   TemplatesFilePath) {}
    }
    #endregion

    #region Template
    /// <summary>
    /// Шаблон События Охоты за сокровищами, лежащий в treasure_hunts.json
    /// </summary>
    /// <created>13.10.2017</created>
    /// <changed>20.10.2017</changed>
    public class TreasureHuntEventTemplate {
        public string ident;
        public int level;
        public string nested_mission_id;
        /// <summary>
        /// May be null. getRequirements in the model returns it unchanged, so callers must check
        /// for null.
        /// </summary>
        public List<Requirement> reqs; //nullable
        /// <summary>
        /// May be null when the template grants no rewards.
        /// </summary>
        public RecompenseHelper rewards; //nullable
    }
    #endregion
}
