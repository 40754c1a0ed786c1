/*
 * Timeline action that, in play mode only, loads the Subtitles widget and shows the text that
 * localizedOrKey returns for localKey. It hides that text again when the action ends or is
 * stopped.
 */
using UnityEngine;
using Core;
using Game;
using GameGUI;
using Data;

namespace CinemaDirector
{
	[CutsceneItem("Pirates", "Show Subtitles", CutsceneItemGenre.GlobalItem)]
	public class ShowSubtitles : CinemaGlobalAction
	{
		public string localKey;
		private Subtitles _subtitle;
		private LazyInjection<IGUILoader> _guiLoader = new LazyInjection<IGUILoader>();
		private LazyInjection<ILocalization> _local = new LazyInjection<ILocalization>();

		public override void Trigger()
		{
			if(!Application.isPlaying)
			{
				return;
			}
			_subtitle=_guiLoader.instance.loadWidget<Subtitles>();
			_subtitle.show(_local.instance.localizedOrKey(localKey));
		}

		public override void Stop()
		{
			End();
		}

		public override void End()
		{
			// This is null when Trigger never ran, as in the editor.
			if(_subtitle != null)
			{
				_subtitle.hide();
			}
		}
	}
}
