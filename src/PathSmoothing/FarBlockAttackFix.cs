/*
 * Swaps a node-count check in two game AI routines for a distance measure. In
 * EAIDestroyArea.Continue and EntityMoveHelper.UpdateMoveHelper, the first NodeCountRemaining call
 * becomes a call to Utils.GetPathLengthDistanceSq, and the instruction after it becomes a push of
 * EndOfPathRangeThresholdSq. The following code therefore works on a float path measure and 1f
 * rather than on a node count.
 */
using HarmonyLib;
using Pathfinding;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;

namespace PathSmoothing;

public static class FarBlockAttackFix
{
	/// <summary>
	/// Example: three points 0.5 apart give a measure of 0.25 + 0.25 = 0.5, which is below 1.
	/// </summary>
	private const float EndOfPathRangeThresholdSq = 1f;

	[HarmonyPatch(typeof(EAIDestroyArea), nameof(EAIDestroyArea.Continue))]
	static class Patches__EAIDestroyArea__Continue
	{
		static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			var matcher = new CodeMatcher(instructions);
			// The static replacement takes the PathEntity that the instance call would have used
			// straight from the stack, so only the result type changes.
			matcher
				.Start()
				.SearchForward(a => (a.operand as System.Reflection.MethodInfo)?.Name == "NodeCountRemaining")
				.SetInstruction(new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(Utils), nameof(Utils.GetPathLengthDistanceSq))))
				.Advance(1)
				.SetInstruction(new CodeInstruction(OpCodes.Ldc_R4, EndOfPathRangeThresholdSq));
			
			return matcher.InstructionEnumeration();
		}
	}

	/// <summary>
	/// This rewrite is the same as above. MainPatches also adds a prefix to this method, and that
	/// prefix runs before this transpiled body.
	/// </summary>
	[HarmonyPatch(typeof(EntityMoveHelper), nameof(EntityMoveHelper.UpdateMoveHelper))]
	static class Patches__EntityMoveHelper__UpdateMoveHelper
	{
		static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			var matcher = new CodeMatcher(instructions);
			matcher
				.Start()
				.SearchForward(a => (a.operand as System.Reflection.MethodInfo)?.Name == "NodeCountRemaining")
				.SetInstruction(new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(Utils), nameof(Utils.GetPathLengthDistanceSq))))
				.Advance(1)
				.SetInstruction(new CodeInstruction(OpCodes.Ldc_R4, EndOfPathRangeThresholdSq));
			
			return matcher.InstructionEnumeration();
		}
	}
}
