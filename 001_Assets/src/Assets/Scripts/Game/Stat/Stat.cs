/*
 * Builds a statistics record and writes it to the log: the event's own fields come first, then the
 * fields of each requested group, which the aggregator reads at the moment of sending. setProject
 * only sets the prefix of each line, and until it is called that prefix formats as empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Game.Stat
{
    /// <summary>
    /// Статистика: событие с его полями и полями групп уходит в журнал проекта статистики
    /// (сервиса статистики здесь нет)
    /// </summary>
    public class Stat : IStat
    {
        private const string LogTag = "Stat";

        private readonly ILog _log;
        private readonly IStatDataAggregator _aggregator;
        private string _project;

        public Stat(ILog log, IStatDataAggregator aggregator)
        {
            _log = log;
            _aggregator = aggregator;
        }

        public void setProject(string projectName)
        {
            _project = projectName;
        }

        public void sendEvent(StatEvent statEvent, params StatFieldsName.FieldGroups[] statGroups)
        {
            // Copying customFields keeps the appended group fields out of the event's own list.
            List<EventField> fields = new List<EventField>(statEvent.customFields);
            foreach (StatFieldsName.FieldGroups group in statGroups)
            {
                fields.AddRange(_aggregator.getFields(group));
            }
            _log.LogFormat(LogTag, "{0}: {1} {2}", _project, statEvent.name, string.Join(" ", fields.Select(field => field.ToString())));
        }
    }
}
