/*
 * Every debug overload has an empty body, so calls to them throughout the program do nothing at
 * runtime, whatever the arguments.
 */
using UnityEngine;
using Alnovio.PossibleGame;

namespace Alnovio.PossibleGame
{
	public class L :  MonoBehaviour
	{
		private const bool isDebug = false;

		public static void debug(string tag,string msg)
		{
		}

		public static void debug(string tag,int msg)
		{
		}

		public static void debug(string tag,float msg)
		{
		}

		public static void debug(string tag,bool msg)
		{
		}

		public static void debug(string tag)
		{
		}
	}
}
