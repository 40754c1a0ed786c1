/*
 * Groups scheduled events; FactionEventModel reads faction from here and treats null as no event.
 */
namespace Data.GameObjects
{
	public class GOSchedulerEvents
	{
		public Coupling coupling;
        public GOFactionEvent faction; 
	}
}
