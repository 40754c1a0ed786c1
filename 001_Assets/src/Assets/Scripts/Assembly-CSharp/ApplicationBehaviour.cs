/*
 * Turns the static quit, suspend and resume handlers, which carry the attributes OnQuit,
 * onApplicationSuspend and OnApplicationResume, into the instance events onQuit, onSuspend and
 * onResume. Each handler looks up the instance through TheGame.ioc and raises its event only when
 * it has a subscriber.
 */
using System;

namespace Platform.App
{
    public class ApplicationBehaviour : IApplicationBehaviour
    {
        private static ApplicationBehaviour _instance
        {
            // The cast requires IApplicationBehaviour to be registered as ApplicationBehaviour;
            // any other implementation makes this throw InvalidCastException.
            get { return (ApplicationBehaviour)TheGame.ioc.getClass<IApplicationBehaviour>(); }
        }

        [OnQuit]
        private static void onApplicationQuitHandler()
        {
            ApplicationBehaviour self = _instance;

            // предоставляем сигнал на деактивацию приложения
            if (self.onQuit != null)
            {
                self.onQuit();
            }
        }

        [onApplicationSuspend]
        private static void onApplicationPauseHandler()
        {
            ApplicationBehaviour self = _instance;

            if (self.onSuspend != null)
            {
                self.onSuspend();
            }
        }

        [OnApplicationResume]
        private static void onApplicationResumeHandler()
        {
            ApplicationBehaviour self = _instance;

            if (self.onResume != null)
            {
                self.onResume();
            }
        }

        public event Action onQuit;

        public event Action onSuspend;

        public event Action onResume;
    }
}
