/*
 * Holds a social user's id, user name and alias as public fields.
 */
using UnityEngine;

namespace Platform.SocialStuff
{
	public class SocialUser
	{
		public string id;
		public string userName;
		public string alias;
		
	}
}
