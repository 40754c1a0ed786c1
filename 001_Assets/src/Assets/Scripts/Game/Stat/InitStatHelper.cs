/*
 * Sends a statistics event per launch step, named after its InitStep member and always carrying a
 * time field with milliseconds since the start mark. The mark is set when the class is first used
 * and reset by init or initializeTime. addAdditionalFields registers player and client values as
 * global fields through the aggregator from the IoC container; extra per-event fields are passed
 * to sendEvent as name/value pairs.
 */
using System;
using System.Collections.Generic;

namespace Game.Stat
{
    /// <summary>
    /// Статистика шагов запуска: событие на каждый шаг с полями "имя/тип", значение и временем от начала запуска
    /// </summary>
    public static class InitStatHelper
    {
        public enum InitStep
        {
            run_step_client_application,
            run_step_client_platform,
            run_step_client_partner_received,
            run_step_client_policy_window,
            run_step_client_port_check,
            run_step_client_xinfo,
            run_step_client_ps_auth,
            run_step_client_bundles,
            run_step_client_scene,
            run_step_client_ban,
            run_step_server_app_id_check,
            stp_user_cache_islost
        }

        /// <summary>
        /// Set by the static initializer on first use of the class; init and initializeTime move it
        /// to the current time.
        /// </summary>
        private static DateTime _startTime = DateTime.UtcNow;

        /// <summary>
        /// Reset to false only by init here.
        /// </summary>
        public static bool sceneOpenedSended;

        public static void init()
        {
            initializeTime();
            sceneOpenedSended = false;
        }

        public static void initializeTime()
        {
            _startTime = DateTime.UtcNow;
        }

        public static void addAdditionalFields(string userId, int sessionNumber, object regdate, string partner, string loginPartner, string clientVersion)
        {
            IStatDataAggregator aggregator = TheGame.ioc.getClass<IStatDataAggregator>();
            // The lambdas capture the arguments, so these exact values are reported for every
            // later event.
            aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, StatFieldsName.uid, EventFieldType.s, () => userId);
            aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, "session", EventFieldType.ui32, () => sessionNumber);
            aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, "regdate", EventFieldType.date, () => regdate);
            aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, "partner", EventFieldType.s, () => partner);
            aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, "login_partner", EventFieldType.s, () => loginPartner);
            aggregator.registerFieldValue(StatFieldsName.FieldGroups.global, "client_version", EventFieldType.s, () => clientVersion);
        }

        public static void sendEvent(InitStep step, params object[] fieldsAndValues)
        {
            List<EventField> fields = new List<EventField>
            {
                new EventField("time", EventFieldType.ui32, (long)(DateTime.UtcNow - _startTime).TotalMilliseconds)
            };
            // Arguments are read in pairs; a trailing name without a value is ignored. Example:
            // sendEvent(step, "port/ui32", 7, "mode", "x") adds port typed ui32 with 7 and mode
            // typed s with x.
            for (int i = 0; i + 1 < fieldsAndValues.Length; i += 2)
            {
                string[] nameAndType = fieldsAndValues[i].ToString().Split('/');
                EventFieldType type;
                // A name without a slash gets type s; Enum.TryParse is case-sensitive here, and on
                // failure type is left at default(EventFieldType).
                Enum.TryParse(nameAndType.Length > 1 ? nameAndType[1] : "s", out type);
                fields.Add(new EventField(nameAndType[0], type, fieldsAndValues[i + 1]));
            }

            IStat stat = TheGame.ioc.getClass<IStat>();
            // The event name is the enum member's name, e.g. run_step_client_scene.
            stat.sendEvent(new StatEvent(step.ToString(), fields), StatFieldsName.FieldGroups.global);
        }
    }
}
