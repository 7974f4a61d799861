// Stand-in for HarmonyX's two statics that the mod calls and the served Lib.Harmony lacks; both
// hand on to Lib.Harmony.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyXStatics
{
	extension(Harmony)
	{
		public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
		{
			var harmony = new Harmony(harmonyInstanceId);
			harmony.PatchAll(assembly);
			return harmony;
		}

		public static void UnpatchID(string harmonyID) => new Harmony(harmonyID).UnpatchAll(harmonyID);
	}
}
