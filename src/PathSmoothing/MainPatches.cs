/*
 * Core smoothing logic, shared through Common's sets. When FindPath starts for an entity that is
 * approaching its attack target, a sphere cast marks the entity in DontSmoothEntities if the
 * straight way is blocked. When a path finishes, the entity is dropped from DirectMovers and,
 * unless marked, re-added if a graph line from the path's first point to its last validates. Each
 * UpdateMoveHelper call then steers direct movers at the target's predicted position before the
 * original method runs.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Pathfinding;
using UnityEngine;
using Object = UnityEngine.Object;
using RaycastModifier = Pathfinding.RaycastModifier;

namespace PathSmoothing;

public static class MainPatches
{
	/// <summary>
	/// Matches the four-parameter ValidateLine overload called below.
	/// </summary>
	private static readonly Type[] ValidateLineTypes =
		[ typeof(GraphNode), typeof(GraphNode), typeof(Vector3), typeof(Vector3) ];

	[HarmonyPatch]
	static class Patches__ASPPathFinder__OnPathFinished
	{
		static MethodInfo TargetMethod()
			=> AccessTools.Method("GamePath.ASPPathFinder:OnPathFinished");
		
		static void Prefix(ref Path p, ref EntityAlive ___entity)
		{
			if (Common.Manager == null)
				Common.Init();

			// A path with fewer than two points has no line to test, so the entity keeps its
			// previous DirectMovers status.
			if (Common.RaycastMod == null || p.vectorPath.Count < 2)
				return;

			// Cleared before each check so a decision made for an earlier path does not carry
			// over.
			Common.DirectMovers.Remove(___entity);
			
			if (Common.DontSmoothEntities.Contains(___entity))
			{
				// The mark is used once: it blocks smoothing for this one finished path only.
				Common.DontSmoothEntities.Remove(___entity);
				return;
			}

			AstarPath.active.fullGetNearestSearch = false;

			// Passes null for both nodes plus the path's first and last points; Common.Init sets
			// the modifier to graph raycasting only.
			if (Traverse.Create(Common.RaycastMod)
				    .Method("ValidateLine", ValidateLineTypes)
				    .GetValue<bool>([ null, null, p.vectorPath[0], p.vectorPath[^1] ]))
			{
				Common.DirectMovers.Add(___entity);
			}
		}
	}
	
	[HarmonyPatch(typeof(EntityMoveHelper), nameof(EntityMoveHelper.UpdateMoveHelper))]
	static class Patches__EntityMoveHelper__UpdateMoveHelper
	{
		static void Prefix(EntityMoveHelper __instance)
		{
			EntityAlive entity = __instance.entity;
			
			EntityAlive target = entity.GetAttackTarget();

			// Unity's bool conversion also treats a destroyed target as absent.
			if (Common.DirectMovers.Contains(entity) && target)
			{
				// The target is led by MotionOffset seconds of its velocity; at 4 units per second
				// and 0.05, the aim point sits 0.2 ahead.
				Vector3 targetPos = target.position + target.GetVelocityPerSecond() * Common.MotionOffset;
				float distance = (entity.position - targetPos).magnitude;
				float range = entity.inventory.holdingItem.Actions[0].Range;
				// With a held item range of 1.5 and a StopRange of 0.8, the entity stops inside
				// 1.2 and otherwise keeps moving toward the lead point.
				float threshold = range * Common.StopRange;

				if (distance < threshold)
				{
					__instance.Stop();
				}
				else
				{
					__instance.SetMoveTo(targetPos, __instance.CanBreakBlocks);
				}
			}
		}
	}

	[HarmonyPatch(typeof(EntityAlive), nameof(EntityAlive.FindPath))]
	static class Patches__EntityAlive__FindPath
	{
		static void Prefix(EntityAlive __instance)
		{
			if (Common.Manager == null)
				Common.Init();

			// tasks is a non-public field read through reflection; if it is null, the prefix does
			// nothing.
			EAITaskList tasks = Traverse.Create(__instance.aiManager).Field("tasks").GetValue<EAITaskList>();

			EntityAlive target = __instance.GetAttackTarget();
			
			// Only entities that have an attack target and an executing EAIApproachAndAttackTarget
			// task are checked.
			if (tasks is null || !target || tasks.GetExecutingTasks().All(a => a.action is not EAIApproachAndAttackTarget))
				return;

			// Both ends are raised by half the entity's height so the cast runs between body
			// centres.
			Vector3 fromPos = __instance.transform.position + (Vector3.up * (__instance.height / 2));
			Vector3 toTarget = target.transform.position + (Vector3.up * (target.height / 2)) - fromPos;
			Vector3 direction = toTarget.normalized;
			float radius = __instance.m_characterController.GetRadius();

			// A hit on the given layer mask between the two entities marks the entity, so the next
			// finished path is left unsmoothed.
			if (Physics.SphereCast(
				    fromPos,
				    radius,
				    direction,
				    out _,
				    toTarget.magnitude,
				    1082195968
			    ))
			{
				Common.DontSmoothEntities.Add(__instance);
			}
		}
	}
}
