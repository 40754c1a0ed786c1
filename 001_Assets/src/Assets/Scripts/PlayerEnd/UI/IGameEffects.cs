/*
 * Declares the screen effects: a fader with optional duration and completion callbacks, and
 * letterbox bars animated over a time that defaults to 0.5. It also covers input blocking, which
 * can be tagged by a BlockSender and lifted per sender or for all, a bad-connection indicator, and
 * a raised foreground with a background-click callback.
 */
using System;
using GameGUI;

// Эффекты интерфейса: затемнение при смене экрана, блокировка ввода, леттербокс, плохая связь
public interface IGameEffects
{
	event Action onModeChanged;

	bool inputBlocked { get; }
	bool letterboxed { get; }

	void showFader(bool simple, float? duration = null, Action onFadeIn = null, bool noBleak = true);
	void hideFaders(float? duration = null, Action onDone = null);
	void setFaderValue(float value);

	void letterboxing(float time = 0.5f, bool showText = true, Action onComplete = null);
	void unLetterboxing(float time = 0.5f, Action onComplete = null);
	void setLetterboxValue(float value);

	void blockInput(bool silent = false, bool? activityIcon = null, BlockSender? sender = null);
	void unblockInput(BlockSender? sender = null);
	void unblockInputFromAll();

	void badConnection(bool show, string sender = null);
	void raiseForeground(Action onBackgroundClicked);
	void unraiseForeground();
}
