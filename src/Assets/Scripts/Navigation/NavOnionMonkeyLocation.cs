/*
 * Places the onion monkey on the travel map each time positioning runs in TravelScene: at Start,
 * after the final additional level load, or on request. When the boat sits on the closest
 * discovered destination and nothing blocks it, a random roll or a pending spirit-call
 * conversation puts it beside the boat. Otherwise it searches 20 shuffled points on a
 * destination's circle collider, preferring the closest revealed destination, for one that is
 * visible, inside the map frame and outside any unpassable zone or fast travel point. Vector2.zero
 * doubles as the "nothing found" result between these steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavOnionMonkeyLocation : MonoBehaviour
{ 
    public float _distanceFromClosestDestination = 1;
    public float _oddsToSpawnOnBoat = 0.3f;
    public float _offsetWhenSpawningOnBoat = 0.3f;
    public string _spawnIfImprotantConversation = "OnionMonkey Talk";
    public List<EventCondition> _blockingConditions = new List<EventCondition>();
    ContactFilter2D _filter;
    /// <summary>
    /// Overlap buffer shared by every FindPosition call; at most 20 overlapping colliders are seen
    /// per query.
    /// </summary>
    Collider2D[] _results = new Collider2D[_numberOfPoints];
    const int _numberOfPoints = 20;
    List<Vector2> _pointsOnCircle = new List<Vector2>();
    /// <summary>
    /// Clone used as the monkey's collider while it sits on the boat, and hidden otherwise.
    /// </summary>
    Collider2D _alternativeCollider;

    /// <summary>
    /// To use if something else moved until this already moved to be sure the position is updated accordingly
    /// </summary>
    public void UpdateOnionMonkeyPosition()
    {
        UpdatePosition();
    }

    private void Awake()
    {
        _filter.useLayerMask = true;
        // Overlap queries only see colliders on layer 17.
        _filter.SetLayerMask(1 << 17);

        var colliders = GetComponentsInChildren<Collider2D>();

        foreach (var c in colliders)
        {
            if(c.GetComponent<StandaloneNavMapInfoTrigger>() == null)
            {
                // Clones the first child collider lacking StandaloneNavMapInfoTrigger, parented to
                // this object; if every child has one, this stays null.
                _alternativeCollider = Instantiate(c, this.transform);
                break;
            }
        }
    }

    void Start()
    {
        UpdatePosition();
    }

    void OnEnable()
    {
        LevelTransitioner.GetInstance().FinalAdditionalLevelLoad += UpdatePosition;
    }

    void OnDisable()
    {
        LevelTransitioner.GetInstance().FinalAdditionalLevelLoad -= UpdatePosition;
    }

    private void UpdatePosition()
    {
        //Se must always happen while on radar otherwise it just happen too early when the distance between the boat and the closest destination is < than this._distance
        if (LevelTransitioner.GetInstance().CurrentLevel.levelName != "TravelScene")
            return;

        var closestDestination = GameUtil.NavSystem.GetClosestDestination(NavVisibility.DISCOVERED);
        // Falls back to the world origin when no discovered destination exists.
        var closestPosition = (closestDestination) ? closestDestination.transform.position : Vector3.zero;
        var boatPos = GameUtil.NavSystem.ConvertMapPositionToWorldSpace(GameUtil.NavSystem.boatPosition);
        var spawnOnBoat = false;
       //Check if onion monkey should spawn on the boat
        if (Vector2.Distance(closestPosition, boatPos) < 0.01f)
        {
            bool blocked = false;
            foreach (var condition in _blockingConditions)
            {
                if (condition.Evaluate())
                {
                    blocked = true;
                    break;
                }
            }
            SpiritType spirit;
            if (!blocked)
            {
                // Skips spirits that are not on board, are released or have no manager; any
                // remaining spirit with an important conversation of priority 3000 or more blocks
                // the boat spawn.
                for (int spiritIndex = 0; spiritIndex < SpiritsStateManager.GetInstance().GetCurrentSpirits().Count; ++spiritIndex)
                {
                    spirit = SpiritsStateManager.GetInstance().GetCurrentSpirits()[spiritIndex];

                    if (!SpiritsStateManager.GetInstance().HasFlag(spirit, StatusFlag.ON_BOARD) ||
                        SpiritsStateManager.GetInstance().HasFlag(spirit, StatusFlag.RELEASED) ||
                        GameUtil.GetSpiritManager(spirit) == null)
                        continue;
                    
                    Character spiritManager = GameUtil.GetSpiritManager(spirit).GetComponent<Character>();

                    if (spiritManager != null && spiritManager._conversationManager != null &&
                         spiritManager._conversationManager.hasImportantConversation &&
                         (int)spiritManager._conversationManager.currentImportantConversation.priority >= 3000)
                    {
                        blocked = true;
                        break;
                    }
                }
            }

            //roll to see if it spawns on the boat
            if(!blocked)
            {
                // With odds 0.3, Random.value at or below 0.3 spawns on the boat, roughly three
                // times in ten.
                spawnOnBoat = (UnityEngine.Random.value <= _oddsToSpawnOnBoat);
            }

            //Check if there's a conversation pending
            if(!blocked && spawnOnBoat == false)
            {
                var conversation = GameUtil.ConversationDatabase.Search(_spawnIfImprotantConversation);
                if (conversation != null && conversation._makeSpiritCall)
                {
                    spawnOnBoat = true;
                }
            }
        }

        if (spawnOnBoat)
        {
            var worldSpaceBoat = GameUtil.NavSystem.ConvertMapPositionToWorldSpace(GameUtil.NavSystem.boatPosition);
            var boatPosInZ = new Vector3(worldSpaceBoat.x, worldSpaceBoat.y, transform.position.z);
            // With offset 0.3 the monkey sits at boat + (0.3, -0.3) and keeps its own z.
            transform.position = boatPosInZ + new Vector3(_offsetWhenSpawningOnBoat, -_offsetWhenSpawningOnBoat, 0);
            // The collider goes exactly on the boat, not at the offset.
            _alternativeCollider.transform.position = boatPosInZ;
            _alternativeCollider.gameObject.SetActive(true);
        }
        else
        {
            _alternativeCollider.gameObject.SetActive(false);
            var position = Vector2.zero;

            //Find a spot between REVEALED and OBSCURED
            var closestRevealed = GameUtil.NavSystem.GetClosestDestination(NavVisibility.REVEALED);
            position = FindPosition(closestRevealed);
            if (position != Vector2.zero)
            {
                // Assigning a Vector2 sets z to 0, unlike the boat branch that keeps z.
                this.transform.position = position;
                return;
            }

            //Otherwise try to find next to a discovered destination
            position = FindPosition(closestDestination);
            if (position != Vector2.zero)
            {
                this.transform.position = position;
                return;
            }

            //We failed to find a position
            if(closestDestination)
                Debug.LogError("Couldn't find position for onion monkey near " + closestDestination.name);
            else
                Debug.LogError("No valid island to spawn Onion Monkey near to");
        }
    }
    /// <summary>
    /// Returns zero for a null destination or when no acceptable point exists, so a real point at
    /// the exact origin would read as failure too.
    /// </summary>
    Vector2 FindPosition(NavDestination closestDestination)
    {
        if (closestDestination == null)
            return Vector2.zero;

        bool fallbackResult = false;
        var circle = closestDestination.GetComponentInChildren<CircleCollider2D>();
        // Finds layer-17 colliders overlapping the destination's circle; results counts how many
        // landed in _results.
        var results = Physics2D.OverlapCollider(circle, _filter, _results);
        // Stored in the field, so each call replaces the points of the previous one.
        _pointsOnCircle = GetPointsOnCircle(circle, _numberOfPoints);
        for (int i = 0; i < results; ++i)
        {
            var collider = _results[i];
            var zone = collider.GetComponent<NavZone>();
            var navObject = collider.GetComponentInParent<NavObject>();
            //If it's an unpassable zone or a fast travel point, pick a point outside of it
            if (zone && !zone.CanBePassed()
                || (navObject != null && navObject.CompareTag("FastTravelPoint")))
            {
                foreach (var point in _pointsOnCircle)
                {
                    if (GameUtil.NavSystem._navMap._revealHandler.IsPositionVisible(point)
                        && IsPointOnMapScreen(point)
                         && collider.OverlapPoint(point) == false)
                    {
                        return point;
                    }
                }
                // Once any blocking collider was found, the unrestricted pass below is skipped and
                // the method returns zero if no point qualified.
                fallbackResult = true;
            }
        }

        if (!fallbackResult)
        {
            // With no blocking overlaps, the first visible point inside the map frame is taken.
            foreach (var point in _pointsOnCircle)
            {
                if (GameUtil.NavSystem._navMap._revealHandler.IsPositionVisible(point) && IsPointOnMapScreen(point))
                {
                    return point;
                }
            }
        }

        return Vector2.zero;
    }

    public List<Vector2> GetPointsOnCircle(CircleCollider2D circle, int numberOfPoints)
    {
        var points = new List<Vector2>();
        for (int i = 0; i < numberOfPoints; i++)
        {
            // With 20 points the angle step is 2π/20, so points sit every 18 degrees at
            // circle.radius around the circle's transform position.
            float ang = i * Mathf.PI * 2 / numberOfPoints;
            Vector2 pos = Vector2.zero;
            float x = Mathf.Cos(ang) * circle.radius;
            float y = Mathf.Sin(ang) * circle.radius;
            pos = (Vector2)circle.transform.position + new Vector2(x, y);
            points.Add(pos);
        }
        // Shuffling makes the first matching point a random choice rather than always the one at
        // angle 0.
        points.Shuffle();
        return points;
    }

    public bool IsPointOnMapScreen(Vector2 point)
    {
        // Strict comparisons exclude points lying exactly on the frame's edges.
        return point.x < GameUtil.NavSystem._navMap._topRightCorner.position.x &&
            point.x > GameUtil.NavSystem._navMap._bottomLeftCorner.position.x &&
            point.y > GameUtil.NavSystem._navMap._bottomLeftCorner.position.y &&
            point.y < GameUtil.NavSystem._navMap._topRightCorner.position.y;
    }
}
