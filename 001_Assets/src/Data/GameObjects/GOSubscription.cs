/*
 * Active subscriptions keyed by string, each with rewards, an expiry time and the time of the last
 * accrual.
 */
using System;
using System.Collections.Generic;
using Common;
using Game.Auxiliary;

namespace Data.GameObjects {
    public class GOSubscriptions {
        public Dictionary<string, GOSubscription> active;
    }

    public class GOSubscription {
        public RecompenseHelper rewards;
        public long expired_at;
        public long last_accure;
        /// <summary>
        /// Adds one day in seconds (86400) to the last accrual. For example, last_accure 1000 gives
        /// 87400.
        /// </summary>
        public long nextAccure { get { return last_accure + (long)TimeSpan.FromDays(1).TotalSeconds; } }
        /// <summary>
        /// Any positive expired_at counts as active; the current time is not compared here.
        /// </summary>
        public bool isActive { get { return expired_at > 0; } }
        /// <summary>
        /// Claimable whenever the rewards summary from RecompenseHelperInfo is not empty.
        /// </summary>
        public bool isClaimable { get { return !RecompenseHelperInfo.getInfo(rewards).isEmpty; } }
    }
}
