// A plain stand-in for the Unity engine, for running the scripts on .NET: box colliders and ray casts
// against them (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// A shape that rays and the mouse can hit.
	public class Collider : Component
	{
	}

	/// A box: size in local space.
	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; }
	}

	/// A physics body; nothing is simulated.
	public class Rigidbody : Component
	{
	}

	/// A half-line from an origin along a unit direction.
	public struct Ray
	{
		private Vector3 rayOrigin;
		private Vector3 rayDirection;

		public Ray(Vector3 origin, Vector3 direction)
		{
			rayOrigin = origin;
			float length = direction.magnitude;
			rayDirection = length > 0f ? direction * (1f / length) : direction;
		}

		public Vector3 origin
		{
			get { return rayOrigin; }
		}

		public Vector3 direction
		{
			get { return rayDirection; }
		}
	}

	/// Where a ray hit a collider.
	public struct RaycastHit
	{
		private Collider hitCollider;
		private float hitDistance;

		internal RaycastHit(Collider collider, float distance)
		{
			hitCollider = collider;
			hitDistance = distance;
		}

		public Collider collider
		{
			get { return hitCollider; }
		}

		public float distance
		{
			get { return hitDistance; }
		}
	}

	/// Ray casts against the box colliders of active objects.
	public class Physics
	{
		/// Every box the ray enters within maxDistance (a box holding the origin is not hit), nearest
		/// first: a piece dropped on the board meets the cell before the area behind the board.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Component component in EngineLoop.sceneComponents)
			{
				BoxCollider box = component as BoxCollider;
				if (box == null || !box.gameObject.activeInHierarchy)
				{
					continue;
				}
				float distance;
				if (Intersect(box, ray, out distance) && distance <= maxDistance)
				{
					hits.Add(new RaycastHit(box, distance));
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		/// The distance at which the ray enters the box (centre = position, size times
		/// lossyScale, turned with the transform).
		private static bool Intersect(BoxCollider box, Ray ray, out float distance)
		{
			distance = 0f;
			Transform transform = box.transform;
			Vector3 scale = transform.lossyScale;
			Quaternion rotation = transform.rotation;
			Vector3 center = transform.position;
			Vector3 half = Vector3.Scale(box.size, scale) * 0.5f;
			Quaternion inverse = Quaternion.Inverse(rotation);
			Vector3 origin = inverse * (ray.origin - center);
			Vector3 direction = inverse * ray.direction;

			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			float[] o = { origin.x, origin.y, origin.z };
			float[] d = { direction.x, direction.y, direction.z };
			float[] h = { Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z) };
			for (int axis = 0; axis < 3; axis++)
			{
				if (Math.Abs(d[axis]) < 1e-9f)
				{
					if (o[axis] < -h[axis] || o[axis] > h[axis])
					{
						return false;
					}
					continue;
				}
				float t1 = (-h[axis] - o[axis]) / d[axis];
				float t2 = (h[axis] - o[axis]) / d[axis];
				enter = Math.Max(enter, Math.Min(t1, t2));
				exit = Math.Min(exit, Math.Max(t1, t2));
			}
			if (exit < enter || enter < 0f)
			{
				return false;
			}
			distance = enter;
			return true;
		}
	}
}
