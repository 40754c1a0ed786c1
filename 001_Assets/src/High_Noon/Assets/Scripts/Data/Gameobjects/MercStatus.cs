/*
 * Five named states for a merc; the enum needs nothing from UnityEngine.
 */
using UnityEngine;

namespace Data.GameObjects {
    public enum MercStatus {
        /// <summary>
        /// Zero, so it is the default value.
        /// </summary>
        none,
        active,
        complete,
        sleep,
        run
    }
}
