/*
 * Picks a graphics quality tier at startup and applies it to Unity. initManager reads
 * graphicsSettings from storage and turns the parsed JSON into a GraphicsSettings object. It then
 * takes the quality stored in game settings, or computes and saves a rating-based recommendation.
 * The quality name selects the matching Unity quality level and is passed to the settings object
 * before applyGraphicSettings reads its current data, so these calls must keep this order.
 */
using UnityEngine;

namespace GameGraphics
{
    public class QualityManager : IQualityManager
    {
        private const string SettingsFileName = "graphicsSettings";

        private const string LogTag = "QualityManager";

        private ILog _log;
        private IStorage _storage;
        private IJsonToDictionary _jsonParser;

        public QualityManager(ILog log, IStorage storage, IJsonToDictionary jsonParser)
        {
            _log = log;
            _storage = storage;
            _jsonParser = jsonParser;
        }

        public Quality quality { get; private set; }

        public GraphicsSettings settings { get; private set; }

        public void initManager()
        {
            string graphicsSettingsText = _storage.readText(SettingsFileName);

            // With no settings text the method stops here, leaving settings and quality at their
            // defaults and Unity's quality level untouched.
            if (string.IsNullOrEmpty(graphicsSettingsText))
            {
                _log.LogError(LogTag, "Can't find graphics settings!");
                return;
            }

            settings = Common.MergeObjectUtility.asObject<GraphicsSettings>(_jsonParser.parse(graphicsSettingsText));

            readGameSettings();
            setUnityConfigurationByName(quality.ToString());
            applyGraphicSettings();

            _log.Log(LogTag, "Quality level: " + quality);
        }

        private void readGameSettings()
        {
            Data.Settings.IGameSettings gameSettings = TheGame.ioc.getClass<Data.Settings.IGameSettings>();

            // The device rating runs only when created is false, and its result is written into
            // the game settings and saved.
            if (gameSettings.created)
            {
                quality = gameSettings.settings.graphics_quality;
            }
            else
            {
                quality = getRecommendedQuality();
                gameSettings.settings.graphics_quality = quality;
                gameSettings.save();
            }
        }

        private Quality getRecommendedQuality()
        {
            Quality calculatedQuality = Quality.High;

            calculatedQuality = getAndroidRecommendedQuality();
            
            return calculatedQuality;
        }

        public Quality getAndroidRecommendedQuality()
        {
            eageramoeba.DeviceRating.DeviceRating.RunMe();
            
			if (eageramoeba.DeviceRating.DeviceRating.AverageScore == 0)
            {
                _log.Log(LogTag, "Can't calculate Device Rating");
                return Quality.Low;
            }
            
			_log.Log(LogTag, "Device Rating: " + eageramoeba.DeviceRating.DeviceRating.AverageScore);

			// Score bands: 0 means no rating and gives Low, scores up to 4.5 give Low, 4.8 gives
			// Medium, and 5 or more gives High.
			if (eageramoeba.DeviceRating.DeviceRating.AverageScore <= 4.5)
            {
                return Quality.Low;
            }
            else if (eageramoeba.DeviceRating.DeviceRating.AverageScore > 4.5 && eageramoeba.DeviceRating.DeviceRating.AverageScore < 5)
            {
                return Quality.Medium;
            }
            else if (eageramoeba.DeviceRating.DeviceRating.AverageScore >= 5)
            {
                return Quality.High;
            }

            return Quality.Low;
        }

        private void setUnityConfigurationByName(string name)
        {
            string[] qualities = QualitySettings.names;

            int index = 0;

            // This is an exact, case-sensitive name match, so the Quality value's name must equal
            // a Unity quality level name. After the loop, index equals the name count only when
            // nothing matched.
            for (; index < qualities.Length; index++)
            {
                if (qualities[index] == name)
                {
                    break;
                }
            }

            if (index == qualities.Length)
            {
                _log.LogError(LogTag, string.Format("Can't set unity quality configuration '{0}'! No such configuration!", name));
                return;
            }

            QualitySettings.SetQualityLevel(index);
            settings.SetQualityLevel(name);
        }

        private void applyGraphicSettings()
        {
            GraphicsSettings.Data currentSettings = settings.CurrentSettings;

            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 0;

            _log.LogFormat(LogTag, "Target frame rate: {0}", currentSettings.GeneralTargetFps);

            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    overrideIOSGraphicsSettings(currentSettings);
                    break;

                case RuntimePlatform.Android:
                    overrideAndroidGraphicsSettings(currentSettings);
                    break;
            }
        }

        private void overrideIOSGraphicsSettings(GraphicsSettings.Data currentSettings)
        {
        }

        private void overrideAndroidGraphicsSettings(GraphicsSettings.Data currentSettings)
        {
            // On Android screens above 330 dpi, a Native downsample setting is raised to
            // Downsample2x2; any other downsample choice is left as it is.
            if (Screen.dpi > 330.0f && currentSettings.GeneralDownsample == GraphicsSettings.GeneralDownsample.Native)
            {
                currentSettings.GeneralDownsample = GraphicsSettings.GeneralDownsample.Downsample2x2;
            }
        }
    }
}
