/*
 * Helpers for the patches and the console command: a path measure that replaces node counts, and a
 * debug monitor that logs an entity's average motion. MonitorEntity and StopMonitoring signal
 * CoMonitorEntity through the stopMonitoring flag, and every run shares the static magnitudes
 * queue and lastTick.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GamePath;
using Pathfinding;
using UnityEngine;

namespace PathSmoothing;

public static class Utils
{
	private static readonly Queue<float> magnitudes = new Queue<float>();
	/// <summary>
	/// Sums the squared length of each segment between projected points rather than squaring the
	/// total. A straight path through 0, 1 and 2 gives 1 + 1 = 2, while its length squared would be
	/// 4. Fewer than two points give 0.
	/// </summary>
	public static float GetPathLengthDistanceSq(PathEntity p)
	{
		int num = p.points.Length;
		if (num < 2)
			return 0f;
		
		var result = 0f;

		for (int i = 0; i < num - 1; i++)
		{
			result += (p.points[i].projectedLocation - p.points[i + 1].projectedLocation).sqrMagnitude;
		}

		return result;
	}

	private static bool stopMonitoring;

	public static void MonitorEntity(int entityId, int windowTime)
	{
		// Tells any running monitor to exit; the new coroutine clears the flag and the old samples
		// a frame later, after the old one has seen it.
		stopMonitoring = true;
		EntityAlive entity = (EntityAlive)GameManager.Instance.World.GetEntity(entityId);
		GameManager.Instance.StartCoroutine(CoMonitorEntity(entity, windowTime));
	}

	public static void StopMonitoring()
	{
		stopMonitoring = true;
	}

	private static IEnumerator CoMonitorEntity(EntityAlive entity, int windowTime)
	{
		yield return null;
		stopMonitoring = false;
		magnitudes.Clear();
		yield return null;

		while (true)
		{
			if (stopMonitoring)
			{
				stopMonitoring = false;
				yield break;
			}
			
			// Takes one sample per game tick, even when frames run faster than ticks.
			if (GameTimer.Instance.ticks != lastTick)
			{
				lastTick = GameTimer.Instance.ticks;

				magnitudes.Enqueue(entity.motion.magnitude);

				// Keeps the last windowTime * 20 samples; a windowTime of 3 keeps 60.
				while (magnitudes.Count > windowTime * 20)
				{
					magnitudes.Dequeue();
				}
				
				// Logs the average on tick counts that are multiples of the window, such as every
				// 60th tick for a windowTime of 3, using whatever samples are held at that point.
				if (GameTimer.Instance.ticks % (ulong)(windowTime * 20L) == 0)
				{
					Log.Warning($"{entity.entityId}: {magnitudes.Average()}");
				}
			}

			yield return null;
		}
	}
	
	private static ulong lastTick;
	
}
