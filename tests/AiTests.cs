// The AI patches on the example's world.
using System.Linq;
using GamePath;
using Pathfinding;
using PathSmoothing;
using UnityEngine;
using Xunit;

public partial class Tests
{
	/// <summary>
	/// The Tests constructor rebuilds the world before each test, so every test starts with the
	/// zombie at (1.5, 1.5) and the player at (10.5, 10.5).
	/// </summary>
	static EntityAlive Zombie => Example.Zombie;
	static EntityAlive Player => Example.Player;
	static LayerGridGraph Graph => (LayerGridGraph)AstarPath.active.graph;

	[Fact]
	public void ZombieWithAClearLineGoesStraightAndStopsInsideReach()
	{
		// Eight seconds are 160 ticks. The zombie starts 9√2 ≈ 12.7 m from the player, and the
		// open diagonal crosses x = 7 at z = 7, clear of the wall cells z 2 to 4.
		Example.RunSeconds(8);
		// Weapon range 2 x StopRange 0.8; on its path it would walk into the player's cell.
		Assert.InRange((Player.position - Zombie.position).magnitude, 1.4f, 1.6f);
	}

	[Fact]
	public void DirectMoverAimsAheadOfAMovingTarget()
	{
		Zombie.FindPath(Player.position);
		// GetVelocityPerSecond multiplies this 0.1 per tick by 20, giving 2 m/s.
		Player.motion = new(0.1f, 0, 0);
		Zombie.moveHelper.UpdateMoveHelper();
		// 2 m/s x MotionOffset 0.05.
		Assert.Equal(10.6f, Zombie.moveHelper.moveToPos.x, 4);
	}

	[Fact]
	public void BlockedLineOrShortPathLeavesTheZombieOnItsPath()
	{
		// The wall now spans x = 7 from z 0 to 9. Only z 10 and 11 stay open, so the path has to
		// detour.
		for (int z = 0; z < 10; z++)
			Graph.NodeAt(7, z).Walkable = false;
		Zombie.FindPath(Player.position);
		Assert.True(Zombie.path.points.Length > 2);
		Assert.DoesNotContain(Zombie, Common.DirectMovers);

		// Start and end fall in one cell, so the breadth-first search returns a one-point path.
		Player.position = Zombie.position;
		Zombie.FindPath(Player.position);
		Assert.Single(Zombie.path.points);
		Assert.DoesNotContain(Zombie, Common.DirectMovers);
	}

	[Fact]
	public void BlockedSightUnsmoothsTheNextPathOnce()
	{
		// A sphere on layer 16 at about mid-height, on the straight line between the two entities.
		Physics.Obstacles.Add((new(6, 0.9f, 6), 0.5f, 16));
		Zombie.FindPath(Player.position);
		Assert.DoesNotContain(Zombie, Common.DirectMovers);

		// The same sphere on layer 0, so only the layer differs between the two paths.
		Physics.Obstacles[0] = (new(6, 0.9f, 6), 0.5f, 0);
		Zombie.FindPath(Player.position);
		Assert.Contains(Zombie, Common.DirectMovers);
	}

	[Fact]
	public void EndOfPathIsJudgedByLength()
	{
		var destroyArea = new EAIDestroyArea { theEntity = Zombie };
		// Both paths have two points, which the stubs' remaining-node count treats alike. Only the
		// 10 m versus 0.5 m length differs, and the player is out of the range of 2 in both cases.
		Zombie.path = new([Zombie.position, Zombie.position + new Vector3(10, 0, 0)]);
		Zombie.moveHelper.UpdateMoveHelper();
		Assert.False(destroyArea.Continue());
		Assert.False(Zombie.moveHelper.IsBlocked);

		Zombie.path = new([Zombie.position, Zombie.position + new Vector3(0.5f, 0, 0)]);
		Zombie.moveHelper.UpdateMoveHelper();
		Assert.True(destroyArea.Continue());
		Assert.True(Zombie.moveHelper.IsBlocked);
	}

	[Fact]
	public void OnlyEnemiesAreSlowed()
	{
		static float[] Speeds(EntityAlive e) => [e.moveSpeed, e.moveSpeedNight, e.moveSpeedAggro, e.moveSpeedAggroMax, e.moveSpeedPanic, e.moveSpeedPanicMax];
		// This entity is never spawned, so only CopyPropertiesFromEntityClass sets its speeds. The
		// zombie went through SpawnEntity in BuildWorld.
		var other = new EntityAlive { entityClass = Zombie.entityClass };
		other.CopyPropertiesFromEntityClass();
		Assert.Equal([1, 2, 3, 4, 5, 6], Speeds(other));
		Assert.Equal(Speeds(other).Select(s => s * 0.92f), Speeds(Zombie));
	}

	[Fact]
	public void MissingNodesGiveEmptyResults()
	{
		// The index is z × width + x, so this is cell (5, 5), the end cell of the line below.
		Graph.nodes[5 * 12 + 5] = null;
		Assert.Null(Graph.GetNearest(new(5.5f, 0, 5.5f), null, null).node);
		Assert.False(Graph.Linecast(new(1.5f, 0, 1.5f), new(5.5f, 0, 5.5f), null, out var hit, null));
		Assert.Equal(5.5f, hit.point.x);
	}

	[Fact]
	public void ReversePatchAnswersAsTheOriginal()
	{
		var modifier = new Pathfinding.RaycastModifier { useGraphRaycasting = true };
		// The first line runs along the open diagonal. The second crosses x = 7 at z = 3.5, a wall
		// cell, so Linecast hits and ValidateLine gives false.
		Assert.True(ReversePatches.RaycastModifier.ValidateLine(modifier, null, null, new(1.5f, 0, 1.5f), new(10.5f, 0, 10.5f)));
		Assert.False(ReversePatches.RaycastModifier.ValidateLine(modifier, null, null, new(1.5f, 0, 3.5f), new(10.5f, 0, 3.5f)));
	}
}
