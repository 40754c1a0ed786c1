namespace Game.Battle.Modification {
    using System.Collections.Generic;

    using Data.GameObjects;



    /// <summary>
    /// Интерфейс модификаторов.
    /// 
    /// Модификаторы используются для различного изменения логики боя для разных боссов, открытия ежедневок и т.д.
    ///
    /// Может быть использован тильдой в начале имени эвента - modifierID. Но это редкий вариант, например для 2х мерного
    /// босса, и в начале боя будет проигрываться три последовательности: диалоги, интро и модификатор.
    /// </summary>
    public interface IModification {
        string introModifier { get; }

        /// <summary>
        /// Receives every hero in the battle together with the modification data.
        /// </summary>
        void setUp(List<GOHero> allHeroes, ModificationData modificationData);
        void beforeBattle();

        /// <summary>
        /// These three flags pick the phases in which the modifier is shown: intro, dodge and
        /// damage.
        /// </summary>
        bool isShowOnIntro { get; }
        bool isShowOnDodge { get; }
        bool isShowOnDamage { get; }
    }
}
