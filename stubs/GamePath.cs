// Stand-in for the game's path finder and the path an entity follows.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

namespace GamePath;

public class ASPPathFinder
{
	public EntityAlive entity;
	readonly Seeker seeker = new();

	public void Calculate(Vector3 from, Vector3 to) => seeker.StartPath(from, to, OnPathFinished);

	// The library's callback: the finished path becomes the entity's.
	void OnPathFinished(Path p) => entity.path = new PathEntity(p.vectorPath);
}

public class PathPoint
{
	public Vector3 projectedLocation;
}

public class PathEntity(List<Vector3> points)
{
	public PathPoint[] points = [.. points.Select(p => new PathPoint { projectedLocation = p })];
	public int currentPathIndex;

	public int NodeCountRemaining() => points.Length - currentPathIndex;
}
