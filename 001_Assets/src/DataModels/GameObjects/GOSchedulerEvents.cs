/*
 * Scheduler event state: one coupling event and a faction event, plus a dictionary of couplings
 * keyed by coupling id. Coupling holds pairs keyed by string, timing, status, what was sent, a
 * reward and requirements. The pair and reward types nest lists of strings.
 */
using System.Collections.Generic;
using Game.Requirements;

namespace Data.GameObjects
{
    public class SchedulerEvents
    {
        public Coupling coupling;
        public GOFactionEvent faction;
        public Dictionary<string, Coupling> currentCoupling = new Dictionary<string, Coupling>();

        /// <summary>
        /// Inserts or overwrites the current coupling under its id, so a duplicate id replaces the
        /// earlier entry instead of throwing.
        /// </summary>
        public SchedulerEvents()
        {
            if (coupling != null)
            {
                if (!currentCoupling.ContainsKey(coupling.id))
                {
                    currentCoupling.Add(coupling.id, coupling);
                }
                else
                {
                    currentCoupling[coupling.id] = coupling;
                }
            }
        }
    }

    /// <summary>
    /// One coupling event. expired_at and started_at are long timestamps, and reqs lists the
    /// requirements attached to it.
    /// </summary>
    public class Coupling
    {
        public Dictionary<string, CouplingPairInfo> pairs;
        public long expired_at;
        public SchedulerStatus status;
        public CouplingSendInfo sended;
        public long started_at;
        public RewardCoupling reward;
        public List<Requirement> reqs;
        public string id;
    }

    /// <summary>
    /// One pair option: the paired string ids, reward entries as lists of strings, a duration and a
    /// skip cost.
    /// </summary>
    public class CouplingPairInfo
    {
        public List<string> pair;
        public List<List<string>> reward;
        public int coupling_time;
        public float skip_cost;
    }

    public class RewardCoupling
    {
        public Game.Auxiliary.RecompenseHelper reward;
        public List<string> pair;
    }

    public class CouplingSendInfo
    {
        public long ending_at;
        public List<List<string>> reward;
        public string key;
        public List<string> pair;
        public long duration;
        public float skip_cost;
    }
}
