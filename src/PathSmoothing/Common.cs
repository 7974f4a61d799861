/*
 * Holds the mod's shared state and settings: a hidden manager object carrying a RaycastModifier,
 * two entity sets that the pathing patches read and write, and the motion offset and stop range
 * read from world properties. Init runs once, while Manager is still null, and Enable and Disable
 * add or remove every patch under the same Harmony ID that InitMod uses.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace PathSmoothing;

public static class Common
{
	public static void Init()
	{
		if (Manager != null)
			return;

		Manager = new GameObject("PathSmoothingManager");
		Manager.AddComponent<Pathfinding.Seeker>();
		RaycastMod = Manager.AddComponent<Pathfinding.RaycastModifier>();
		// Only the pathfinding graph is tested for line of sight, not physics colliders.
		RaycastMod.useRaycasting = false;
		RaycastMod.useGraphRaycasting = true;

		UpdateProperties();
	}
	
	public static void Enable()
	{
		if (!Harmony.HasAnyPatches("PathSmoothing"))
			Harmony.CreateAndPatchAll(typeof(global::Init).Assembly, "PathSmoothing");
	}
	
	public static void Disable()
	{
		if (Harmony.HasAnyPatches("PathSmoothing"))
			Harmony.UnpatchID("PathSmoothing");
	}

	private const float MotionOffsetDefault = 0.05f;
	private const float StopRangeDefault = 0.8f;
	public static float MotionOffset { get; set; } = MotionOffsetDefault;
	public static float StopRange { get; set; } = StopRangeDefault;

	public static readonly HashSet<EntityAlive> DontSmoothEntities = [];
	public static readonly HashSet<EntityAlive> DirectMovers = [];
	public static GameObject Manager = null;
	public static Pathfinding.RaycastModifier RaycastMod = null;

	public static void UpdateProperties()
	{
		MotionOffset = WorldEnvironment.Properties.GetFloat("PathSmoothing_MotionOffset");
		StopRange = WorldEnvironment.Properties.GetFloat("PathSmoothing_StopRange");

		// A property that reads as zero falls back to its default; for example, a StopRange of 0
		// becomes 0.8.
		if (MotionOffset == 0)
			MotionOffset = MotionOffsetDefault;
		
		if (StopRange == 0)
			StopRange = StopRangeDefault;
	}
}
