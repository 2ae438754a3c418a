/*
 * Holds a single global flag, set to true by default.
 */
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrincessCivilization
{
	public static class GameOptions
	{
		public static bool InsertBuildingsAtBeginningOfQueue = true;
	}
}
