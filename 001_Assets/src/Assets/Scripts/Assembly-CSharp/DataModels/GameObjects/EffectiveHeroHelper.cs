/*
 * PlayerHero extends the mission hero with owned-hero state: base hero data, experience, stamina,
 * status and a hire expiry.
 */
using System;

namespace Data.GameObjects
{
    public class PlayerHero : GOMissionHero
    {
        public GOHero goHero;
        public int exp;
        public int stamina;
        public long stamina_timestamp;
        public long stamina_left;
        public GOHeroStatus status;
        public long expired_at;

        /// <summary>
        /// Repeats "I" once per enhance level, so 3 gives "III". Zero or a negative value gives an
        /// empty string.
        /// </summary>
        public string getEnhanceLevelString(int enhance)
        {
            string enhanceLevelStr = String.Empty;
            for (int i = 0; i < enhance; i++) {
                enhanceLevelStr += "I";
            }

            return enhanceLevelStr;
        }
    }
}
