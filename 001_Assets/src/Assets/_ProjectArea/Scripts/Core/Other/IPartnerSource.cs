using System;

/// <summary>
/// Источник, от которого приходит партнёр (откуда пришёл игрок)
/// </summary>
public interface IPartnerSource
{
	event Action<IPartnerSource, string> onPartnerReceived;

	string partnerName { get; }
	bool priority { get; }
}
