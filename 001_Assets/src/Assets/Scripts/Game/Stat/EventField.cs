/*
 * Immutable name, type and value of one statistics field; ToString renders it as name/type=value,
 * e.g. time/ui32=120.
 */
namespace Game.Stat
{
    /// <summary>
    /// Поле события статистики: имя, тип и значение
    /// </summary>
    public class EventField
    {
        public readonly string name;
        public readonly EventFieldType type;
        public readonly object value;

        public EventField(string name, EventFieldType type, object value)
        {
            this.name = name;
            this.type = type;
            this.value = value;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}={2}", name, type, value);
        }
    }
}
