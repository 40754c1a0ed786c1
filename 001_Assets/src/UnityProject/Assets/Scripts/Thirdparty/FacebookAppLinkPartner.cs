/*
 * Adapts FacebookInitialization.onGetApplink to IPartnerSource. The constructor subscribes to that
 * static event, and each link received is re-raised as onPartnerReceived with this object as the
 * source.
 */
using System;

namespace Initializers
{
	public class FacebookAppLinkPartner : IPartnerSource
	{
		public event Action<IPartnerSource, string> onPartnerReceived;

		public string partnerName
		{
			get
			{
				return "FacebookApplink";
			}
		}

		public bool priority
		{
			get
			{
				return true;
			}
		}

		public FacebookAppLinkPartner()
		{
			FacebookInitialization.onGetApplink += partnerReceived;
		}

		private void partnerReceived(string partner)
		{
			if (this.onPartnerReceived != null)
			{
				this.onPartnerReceived(this, partner);
			}
		}
	}
}
