/*
 * Static Facebook settings: the permission lists requested for reading and for publishing, plus
 * the app's display name and id.
 */
using System.Collections.Generic;

namespace GalviRen.Facebook
{
	public class FacebookSDK
	{
		public static List<string> ReadPermissions = new List<string> { "public_profile" };
		public static List<string> PublishPermissions = new List<string> { "publish_actions" };
		public const string FacebookApp = "Give Me 5 l'App";
		public const string FacebookAppId = "YOUR_FACEBOOK_APP_ID";
	}
}
