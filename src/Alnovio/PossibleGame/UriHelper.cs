/*
 * Gives the last segment of a URL's path, so a path of /TVC/TVC.zip gives "TVC.zip".
 */
using System;
using System.IO;

namespace Alnovio.PossibleGame
{
	public class UriHelper
	{
		public static string GetFileName(string url)
		{
			return Path.GetFileName(new Uri(url).AbsolutePath);
		}
	}
}
