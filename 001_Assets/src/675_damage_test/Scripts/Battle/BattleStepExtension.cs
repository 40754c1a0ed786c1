/*
 * Chooses which cutscene object type to show for a battle step from the step and whether its QTE
 * succeeded, checking cases in a fixed priority order.
 */
using Data.Battle;

namespace Game.Battle {
	/// <summary>
	/// Какие объекты катсцены показывать для шага боя (CutsceneObject.objectTypes).
	/// </summary>
	public static class BattleStepExtension {
		public static CutsceneObjectType getCutsceneType(this BattleStep step, bool isQTESuccess) {
			if (step.isSpecial) {
				return CutsceneObjectType.Special;
			}
			// A special step takes precedence over everything, and free attack or defend steps
			// ignore crits. For example, a failed free defend gives QTEFail, and a failed ordinary
			// crit step gives Crit.
			if (step.ActionType == SequenceType.FreeAttack || step.ActionType == SequenceType.FreeDefend) {
				return isQTESuccess ? CutsceneObjectType.Freeattack : CutsceneObjectType.QTEFail;
			}
			if (isQTESuccess) {
				return CutsceneObjectType.QTESuccess;
			}
			return step.IsCrit ? CutsceneObjectType.Crit : CutsceneObjectType.Attack;
		}
	}
}
