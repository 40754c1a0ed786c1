/*
 * Adapts FacebookInitialization.onGetDeffered to IPartnerSource. The constructor subscribes to
 * that static event, and each link received is re-raised as onPartnerReceived with this object as
 * the source.
 */
using System;

namespace Initializers
{
	public class FacebookDefferedPartner : IPartnerSource
	{
		public event Action<IPartnerSource, string> onPartnerReceived;

		public string partnerName
		{
			get
			{
				return "FacebookDeffered";
			}
		}

		public bool priority
		{
			get
			{
				return true;
			}
		}

		public FacebookDefferedPartner()
		{
			FacebookInitialization.onGetDeffered += partnerReceived;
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
