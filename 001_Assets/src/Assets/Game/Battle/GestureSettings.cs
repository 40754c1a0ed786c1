using System.Collections.Generic;

namespace Game.Battle {
    /// <summary>
    /// Настройки одного жеста из battle_parameters.json (пустое поле - оставить значение из префаба).
    /// </summary>
    public class GestureSettings {
        public float? duration;
        public int? accelerationPow;
        public List<SuccessZones> successZones = new List<SuccessZones>();
    }
}
