/*
 * Field type codes for stat event fields, with implicit values from m at 0 to td32 at 15.
 */
namespace Game.Stat
{
    public enum EventFieldType
    {
        m, 
		s,
		date,
		ui8,
		ui16,
		ui32,
		ui64,
		pd,
		sd,
        td,
        pd16,
        sd16,
        td16,
        pd32,
        sd32,
        td32
    }
}
