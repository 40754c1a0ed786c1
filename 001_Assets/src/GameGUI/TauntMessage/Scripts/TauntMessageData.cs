/*
 * Holds one source's current taunt message and its show timing. The text key is looked up in the
 * template library on each read, and localeId is null when messageId matches no template.
 */
using System;
using Game;

namespace GameGUI.TauntMessage
{
	public class TauntMessageData
	{
		private readonly ISimpleLibrary<TauntMessageTemplate> _tauntMessageLibrary;

		public string sourceId;
		public string messageId;
		public object additionalData;
		public DateTime? replayAtTime;
		public DateTime? shownTime;

		public TauntMessageData(ISimpleLibrary<TauntMessageTemplate> tauntMessageLibrary)
		{
			_tauntMessageLibrary = tauntMessageLibrary;
		}
		
		public string localeId
		{
			get
			{
				var template = _tauntMessageLibrary.itemById(messageId);
				return template == null ? null : template.l10n;
			}
		}
	}
}
