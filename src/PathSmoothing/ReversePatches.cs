/*
 * Exposes RaycastModifier's non-public ValidateLine as a static call: Harmony replaces the stub
 * body with the original method, which takes the instance as its first argument.
 */
using HarmonyLib;
using Pathfinding;

namespace PathSmoothing;

public static class ReversePatches
{
	[HarmonyPatch]
	public static class RaycastModifier
	{
		[HarmonyReversePatch(HarmonyReversePatchType.Original)]
		[HarmonyPatch(typeof(global::Pathfinding.RaycastModifier), "ValidateLine")]
		public static bool ValidateLine(global::Pathfinding.RaycastModifier inst, GraphNode node1, GraphNode node2, UnityEngine.Vector3 start, UnityEngine.Vector3 end)
		{
			return default;
		}
	}
}
