// Stand-in for the UnityEngine members the mod and the stand-in call: objects and components,
// coroutines, vectors and sphere casts against the obstacles the host places.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
	// A Unity object tests true while it exists.
	public static implicit operator bool(Object o) => o is not null;
}

public class GameObject(string name) : Object
{
	public readonly string name = name;

	public T AddComponent<T>() where T : Component, new() => new();
}

public class Transform
{
	public Vector3 position;
}

public class Component : Object
{
	public readonly Transform transform = new();
}

public class MonoBehaviour : Component
{
	static readonly List<IEnumerator> coroutines = [];

	public void StartCoroutine(IEnumerator routine) => coroutines.Add(routine);

	// Called once a frame by the host's world; a finished coroutine drops out.
	public static void StepCoroutines() => coroutines.RemoveAll(c => !c.MoveNext());
}

public struct Vector3(float x, float y, float z)
{
	public float x = x, y = y, z = z;

	public static Vector3 up => new(0, 1, 0);
	public float sqrMagnitude => x * x + y * y + z * z;
	public float magnitude => MathF.Sqrt(sqrMagnitude);
	public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : default;

	public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
	public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
	public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct RaycastHit
{
	public float distance;
}

public static class Physics
{
	// Spheres that the host places, each on a layer.
	public static readonly List<(Vector3 centre, float radius, int layer)> Obstacles = [];

	// Hits the first obstacle on the mask that the sphere touches on its way.
	public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
	{
		foreach (var (centre, r, layer) in Obstacles)
		{
			float along = Math.Clamp(Vector3.Dot(centre - origin, direction), 0, maxDistance);
			if ((layerMask & 1 << layer) != 0 && (origin + direction * along - centre).magnitude <= r + radius)
			{
				hitInfo = new() { distance = along };
				return true;
			}
		}

		hitInfo = default;
		return false;
	}
}
