/*
 * A single expiry timestamp, used as the value type of LeagueClan.cooldowns.
 */
using JetBrains.Annotations;

namespace Data.GameObjects.League {
    [UsedImplicitly]
    public class CooldownData {
        public long expired_at;
    }
}
