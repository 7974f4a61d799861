/*
 * Transpilers that add early exits to two grid graph methods of the A* pathfinding library. The
 * GetNearest patch returns a zeroed result just after GetNearestNode when local 4 is unset. The
 * five-parameter Linecast patch, after its second GetNearest call, replays a block of its own
 * instructions when local 2 or local 3 is unset. Both patches find their insertion points by
 * opcode and called-method name, so they depend on those patterns being present.
 */
using HarmonyLib;
using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using JetBrains.Annotations;
using UnityEngine;

namespace PathSmoothing.ErrorHandling;

[HarmonyPatch(typeof(LayerGridGraph), nameof(LayerGridGraph.GetNearest))]
static class Patches__Pathfinding__LayerGridGraph__GetNearest
{
	[UsedImplicitly]
	static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator gen)
	{
		var matcher = new CodeMatcher(instructions);
		var label = gen.DefineLabel();

		// The method's first initobj supplies the type token used below to zero local 7, which is
		// then returned.
		matcher.Start()
			.SearchForward(a => a.opcode == OpCodes.Initobj);
		var instruction = matcher.Instruction;

		// Two instructions past the GetNearestNode call: if local 4 is null or zero, local 7 is
		// zeroed and returned; otherwise control jumps to the label on the trailing nop and the
		// method continues as before.
		matcher.SearchForward(a => (a.operand as MethodInfo)?.Name == nameof(LayerGridGraph.GetNearestNode))
			.Advance(2)
			.Insert
			(
				new CodeInstruction(OpCodes.Ldloc, 4),
				new CodeInstruction(OpCodes.Brtrue, label),
				new CodeInstruction(OpCodes.Ldloca, 7),
				instruction,
				new CodeInstruction(OpCodes.Ldloc, 7),
				new CodeInstruction(OpCodes.Ret),
				new CodeInstruction(OpCodes.Nop)
				{
					labels = { label }
				}
			);

		return matcher.InstructionEnumeration();
	}
}

[HarmonyPatch]
static class Patches__Pathfinding__GridGraph__Linecast5
{
	/// <summary>
	/// Picks the Linecast overload by its parameter count of five, since several overloads share
	/// the name.
	/// </summary>
	[UsedImplicitly]
	static MethodInfo TargetMethod() =>
		typeof(GridGraph).GetMethods()
			.FirstOrDefault(a => a.Name == nameof(GridGraph.Linecast) && a.GetParameters().Length == 5);

	[UsedImplicitly]
	static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator gen)
	{
		var matcher = new CodeMatcher(instructions);
		var label1 = gen.DefineLabel();
		var label2 = gen.DefineLabel();

		matcher.Start()
			.SearchForward(a => a.opcode == OpCodes.Ldnull)
			.Advance(-1);
		// The block starts one instruction before the first ldnull and is captured before any
		// insertion, so the replayed copy matches the unpatched method.
		var instructionsToCopy = matcher.InstructionsInRange(matcher.Pos, matcher.Pos + 7);

		// Skips the first GetNearest call and inserts four instructions past the second. If locals
		// 2 and 3 are both set, control branches to label2 past the copy; if either is unset, it
		// falls through label1 into the copied block, which is inserted just after the label1 nop.
		matcher.Start()
			.SearchForward(a => (a.operand as MethodInfo)?.Name == nameof(LayerGridGraph.GetNearest))
			.Advance(1)
			.SearchForward(a => (a.operand as MethodInfo)?.Name == nameof(LayerGridGraph.GetNearest))
			.Advance(4)
			.Insert
			(
				new CodeInstruction(OpCodes.Ldloc_2),
				new CodeInstruction(OpCodes.Brfalse, label1),
				new CodeInstruction(OpCodes.Ldloc_3),
				new CodeInstruction(OpCodes.Brfalse, label1),
				new CodeInstruction(OpCodes.Br, label2),
				new CodeInstruction(OpCodes.Nop)
				{
					labels = { label1 }
				},
				new CodeInstruction(OpCodes.Nop)
				{
					labels = { label2 }
				}
			)
			.SearchForward(a => a.opcode == OpCodes.Nop)
			.Advance(1)
			.Insert(instructionsToCopy);

		return matcher.InstructionEnumeration();
	}
}
