// Stand-in for the A* Pathfinding library inside the game: a one-layer grid graph with its
// nearest-node and line queries, a breadth-first path search and the raycast modifier.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding;

public class GraphNode(Vector3 position)
{
	public Vector3 position = position;
	public bool Walkable = true;
}

public class GridNode(Vector3 position) : GraphNode(position);

public class NNConstraint;

public struct NNInfoInternal
{
	public GraphNode node;
	public Vector3 clampedPosition;
}

public struct GraphHitInfo
{
	public GraphNode node;
	public Vector3 point;
}

public class Path
{
	public List<Vector3> vectorPath = [];
}

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;
	public bool fullGetNearestSearch = true;
	public GridGraph graph;
}

public abstract class GridGraph
{
	public int width, depth;
	// A node a cell, at its centre; null where the cell has no ground.
	public GridNode[] nodes;

	public GridNode NodeAt(int x, int z) => x >= 0 && z >= 0 && x < width && z < depth ? nodes[z * width + x] : null;

	bool OnGraph(Vector3 p) => p.x >= 0 && p.z >= 0 && p.x < width && p.z < depth;

	public abstract NNInfoInternal GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint);

	// True where the line crosses a cell without walkable ground. The early return and the nodes in
	// locals 2 and 3 keep the shape the mod's transpiler expects.
	public bool Linecast(Vector3 from, Vector3 to, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace)
	{
		Vector3 line = to - from;
		int steps = (int)(line.magnitude * 2) + 1;
		hit = default;
		// A line with both ends off the graph misses it.
		if (!OnGraph(from) && !OnGraph(to))
		{
			hit.node = null;
			hit.point = to;
			return false;
		}

		var start = GetNearest(from, null, hint).node as GridNode;
		var end = GetNearest(to, null, hint).node as GridNode;
		// Half-cell steps from the start cell's centre to the end cell's.
		for (int i = 0; i <= steps; i++)
		{
			Vector3 p = start.position + (end.position - start.position) * ((float)i / steps);
			GridNode node = NodeAt((int)p.x, (int)p.z);
			if (node is not { Walkable: true })
			{
				hit.node = node;
				hit.point = p;
				return true;
			}

			trace?.Add(node);
		}

		return false;
	}
}

public class LayerGridGraph : GridGraph
{
	public LayerGridGraph(int width, int depth)
	{
		this.width = width;
		this.depth = depth;
		nodes = new GridNode[width * depth];
		for (int i = 0; i < nodes.Length; i++)
			nodes[i] = new(new(i % width + 0.5f, 0, i / width + 0.5f));
	}

	public GraphNode GetNearestNode(Vector3 position, int x, int z, NNConstraint constraint) => NodeAt(x, z);

	// The node of the cell nearest to the position, and the position clamped into that cell. The
	// node is local 4 and the empty result's local 7, as the mod's transpiler expects.
	public override NNInfoInternal GetNearest(Vector3 position, NNConstraint constraint, GraphNode hint)
	{
		// A graph not scanned yet has no nodes.
		if (nodes == null)
			return default;

		int x = Math.Clamp((int)MathF.Floor(position.x), 0, width - 1);
		int z = Math.Clamp((int)MathF.Floor(position.z), 0, depth - 1);
		float minX = x, minZ = z;
		GraphNode node = GetNearestNode(position, x, z, constraint);
		Vector3 centre = node.position;
		NNInfoInternal result = new() { node = node, clampedPosition = new(Math.Clamp(position.x, minX, minX + 1), centre.y, Math.Clamp(position.z, minZ, minZ + 1)) };
		return result;
	}
}

public class Seeker : MonoBehaviour
{
	static readonly Vector3[] steps = [new(1, 0, 0), new(-1, 0, 0), new(0, 0, 1), new(0, 0, -1)];

	// Breadth-first over walkable cells; the path goes to the callback, empty where none is found.
	public void StartPath(Vector3 start, Vector3 end, Action<Path> callback)
	{
		GridGraph graph = AstarPath.active.graph;
		GraphNode first = graph.GetNearest(start, null, null).node, last = graph.GetNearest(end, null, null).node;
		var cameFrom = new Dictionary<GraphNode, GraphNode> { [first] = null };
		var open = new Queue<GraphNode>([first]);
		while (open.TryDequeue(out var node) && node != last)
			foreach (var step in steps)
			{
				Vector3 p = node.position + step;
				if (graph.NodeAt((int)p.x, (int)p.z) is { Walkable: true } next && cameFrom.TryAdd(next, node))
					open.Enqueue(next);
			}

		var path = new Path();
		for (var node = cameFrom.ContainsKey(last) ? last : null; node != null; node = cameFrom[node])
			path.vectorPath.Insert(0, node.position);
		callback(path);
	}
}

public class RaycastModifier : MonoBehaviour
{
	public bool useRaycasting = true, useGraphRaycasting;

	// Clear where the active graph's line between the points hits nothing.
	protected bool ValidateLine(GraphNode n1, GraphNode n2, Vector3 v1, Vector3 v2)
		=> !(useGraphRaycasting && AstarPath.active.graph.Linecast(v1, v2, n1, out _, null));
}
