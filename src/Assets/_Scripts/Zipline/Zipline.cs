/*
 * Builds a zipline's edge collider from a Bezier curve and answers where a body sits on that line
 * and which way to travel along it. The collider is rebuilt from editor callbacks or from
 * UpdateSplineCollider. At runtime, both queries cast the same downward ray against the
 * LEVEL_BOUND layer and accept only hits on this zipline's own edge collider.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class Zipline : MonoBehaviour
{
	public BezierCurve _spline;
	public EdgeCollider2D _edgeCollider;

	ContactFilter2D _contactFilter;
	ContactFilter2D _filter;
	ContactPoint2D[] _contactPoints = new ContactPoint2D[1];
	Vector2[] _colliderPoints = new Vector2[21];
	RaycastHit2D[] _hits = new RaycastHit2D[5];

	#region Editor Functions
	void OnValidate()
	{
		if (GameUtil.ShouldCancelOnValidate(this, gameObject))
		{
			return;
		}
		FetchComponents();
		UpdateCollider();
	}

	public void UpdateSplineCollider(bool includeInactive = false)
	{
		FetchComponents(includeInactive);
		UpdateCollider();
	}

	void FetchComponents(bool includeInactive = false)
	{
		if (_spline == null)
		{
			_spline = GetComponentInChildren<BezierSpline>(includeInactive);
		}
		if (_edgeCollider == null)
		{
			_edgeCollider = GetComponentInChildren<EdgeCollider2D>(includeInactive);
		}
	}

	void Reset()
	{
		FetchComponents();
		UpdateCollider();

		//Debug purposes only
		Debug.Log(1);
		Debug.Log(-1);
	}
	#endregion

	void Awake()
	{
		_contactFilter.NoFilter();
		_contactFilter.useTriggers = true;

		// The queries use this filter, so they see only LEVEL_BOUND colliders, triggers included.
		_filter.SetLayerMask(GameUtil.GetLayerMaskFromLayer((int)LayerType.LEVEL_BOUND));
		_filter.useLayerMask = true;
		_filter.useTriggers = true;
	}

	void UpdateCollider()
	{
		if (_spline != null && _edgeCollider != null)
		{
			Vector2[] points = new Vector2[21];
			// Samples 21 evenly spaced points at t = 0, 0.05 ... 1, so the collider is a
			// 20-segment polyline that follows the curve.
			for (int position = 0; position <= 20; position++)
			{
				Vector2 v = _spline.GetPoint(position / 20f, false);
				points[position] = v;
			}
			_edgeCollider.points = points;
		}
	}

	public Vector2 GetPositionOnZipline(PhysicsManager otherPhysicsManager)
	{
		// The ray starts 10 units above the body and runs for 20, covering 10 above to 10 below.
		// The buffer keeps at most 5 hits, and with no hit on this zipline the body's own position
		// is returned.
		int hitCount = Physics2D.Raycast(new Vector2(otherPhysicsManager.position.x, otherPhysicsManager.position.y + 10), Vector2.down, _filter, _hits, 20);
		for (int i = 0; i < hitCount; i++)
		{
			if (_hits[i].collider is EdgeCollider2D && _hits[i].collider == _edgeCollider)
			{
				return _hits[i].point;
			}
		}
		return otherPhysicsManager.position;
	}

	public Vector2 GetZiplineDirection(PhysicsManager otherPhysicsManager, Vector2 referenceDirection)
	{
		RaycastHit2D hit = new RaycastHit2D();
		int hitCount = Physics2D.Raycast(new Vector2(otherPhysicsManager.position.x, otherPhysicsManager.position.y + 10), Vector2.down, _filter, _hits, 20);
		for (int i = 0; i < hitCount; i++)
		{
			if (_hits[i].collider is EdgeCollider2D && _hits[i].collider == _edgeCollider)
			{
				hit = _hits[i];
				break;
			}
		}

		// With no hit, or a normal with no x part on a flat section, the method falls back to
		// normalized velocity, which is zero when the body is still.
		if (hit.collider == null || hit.normal.x == 0)
		{
			return otherPhysicsManager.velocity.normalized;
		}

		// The normal is rotated a quarter turn clockwise, so normal (0.6, 0.8) gives (0.8, -0.6).
		// With referenceDirection (-1, 0) the product is negative, so the direction flips to
		// (-0.8, 0.6).
		Vector2 zipDirection = new Vector2(hit.normal.y, -hit.normal.x);
		if (referenceDirection.x * zipDirection.x < 0)
		{
			zipDirection = new Vector2(-zipDirection.x, -zipDirection.y);
		}
		return zipDirection;
	}
}
