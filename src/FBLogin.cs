using System;
using System.Collections.Generic;
using Facebook.Unity;

public static class FBLogin
{
	/// <summary>
	/// Asks the person to log in with Facebook, then calls back whether or not they did.
	/// </summary>
	public static void promptForLogin(Action callback)
	{
		FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, (ILoginResult result) => callback());
	}
}
