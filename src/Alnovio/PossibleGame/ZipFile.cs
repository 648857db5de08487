using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Alnovio.PossibleGame
{
	public class ZipFile
	{
		/// <summary>
		/// Unpacks the zip's bytes into folder, keeping its inner paths (the pack's videos land in
		/// folder/TVC/).
		/// </summary>
		public static void UnZip(string folder, byte[] bytes)
		{
			new FastZip().ExtractZip(new MemoryStream(bytes), folder, FastZip.Overwrite.Always, null, null, null, false, true);
		}
	}
}
