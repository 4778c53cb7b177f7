/*
 * Extends the distance-driven velocity blend with two options. A tag can pick the distance target
 * at Awake. A smart direction can flip velocity components on the axes where the target lies on
 * the negative side of this object. ApplyEffect first computes the blended velocity, then
 * multiplies each component by a +1 or -1 sign from AdjustVelocityDirection.
 */
using UnityEngine;

public class ApplyVelocityDirectionByDistanceWithTagTarget : ApplyVelocityDirectionByDistance
{
    /// <summary>
    /// The string "None" means no override, and the target keeps whatever was assigned.
    /// </summary>
    public string _targetTagOverride = "None";
    public bool _useSmartDirection = false;

    protected void Awake()
    {
        GameObject distanceTargetGameobject = null;

        //Does a tag target name exist?
        if ( _targetTagOverride != "None" )
        {
            //Trying to find a gameObject using the tag
            distanceTargetGameobject = GameObject.FindGameObjectWithTag( _targetTagOverride );
        }

        // The target is replaced only when a tagged object was found, and then with that object's
        // ObjectTarget component.
        if ( distanceTargetGameobject )
        {
            _distanceTargetObject = distanceTargetGameobject.GetComponent<ObjectTarget>();
        }
    }

    protected override void ApplyEffect( float interpForce )
    {
        // Without smart direction the signs stay (1, 1), so the blend is applied unchanged.
        Vector2 direction = new Vector2( 1, 1 );

        if ( _useSmartDirection )
        {
            direction = AdjustVelocityDirection();
        }

        _movingRigidbody.velocity = Vector2.Lerp( _minVelocity, _maxVelocity, interpForce );

        // Example: a blend of (3, 2) with direction (-1, 1) becomes (-3, 2).
        _movingRigidbody.velocity = new Vector2( _movingRigidbody.velocity.x * direction.x, _movingRigidbody.velocity.y * direction.y );
    }

    protected virtual Vector2 AdjustVelocityDirection()
    {
        Vector2 retDirection = new Vector2( 1, 1 );

        // opposite x and y target direction according to rule	
        if ( _checkDistanceOnAxis == CheckDistanceOnAxis.X )
        {
            if ( _distanceTargetObject.transform.position.x - transform.position.x < 0 )
            {
                retDirection.x = -1;
            }
        }
        else if ( _checkDistanceOnAxis == CheckDistanceOnAxis.Y )
        {
            if ( _distanceTargetObject.transform.position.y - transform.position.y < 0 )
            {
                retDirection.y = -1;
            }
        }
        else
        {
            if ( _distanceTargetObject.transform.position.x - transform.position.x < 0 )
            {
                retDirection.x = -1;
            }

            if ( _distanceTargetObject.transform.position.y - transform.position.y < 0 )
            {
                retDirection.y = -1;
            }
        }

        return retDirection;
    }
}
