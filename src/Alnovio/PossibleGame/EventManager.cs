/*
 * Declares the static GameStart event, which only this class can raise.
 */
using System;

namespace Alnovio.PossibleGame
{
	public static class EventManager
	{
		public static event Action GameStart;
	}
}
