/*
 * Returns one factor of a plant's growth speed. FruitGrowSaveData.GetGrowthMultiplier multiplies
 * the results of all of them together, so a factor of 1 leaves growth unchanged.
 */
using UnityEngine;

[System.Serializable]
public class PlantGrowthMultiplier
{
    [SerializeField] private PlantingGrowMultiplierType _type;
    [SerializeField] private EventCondition _condition;
    [SerializeField] private float _multiplier;

    /// <summary>
    /// Shared by all instances; RaycastNonAlloc fills at most these 50 slots and drops any further
    /// hits.
    /// </summary>
    private static RaycastHit2D[] _hits = new RaycastHit2D[50];

    /// <summary>
    /// Returns the multiplier when the condition of this modifier is met, 1 otherwise.
    /// </summary>
    public float Evaluate(GameObject plant)
    {
        switch (_type)
        {
            case PlantingGrowMultiplierType.CONDITION:
                if (!_condition.Evaluate())
                {
                    return 1f;
                }
                return _multiplier;

            case PlantingGrowMultiplierType.BUILDING_ABOVE:
            case PlantingGrowMultiplierType.NO_BUILDING_ABOVE:
                bool buildingAbove = false;
                Vector2 origin = plant.transform.position;
                // Heights above 800 are shifted down by 1000 before the cast, so y = 850 casts
                // from -150.
                if (origin.y > 800f)
                {
                    origin.y -= 1000f;
                }

                // Casts 200 units straight up and hits only the building-only layer.
                int hitCount = Physics2D.RaycastNonAlloc(origin, Vector2.up, _hits, 200f, GameUtil.GetLayerMaskFromLayer((int)LayerType.COLLIDE_BUILDING_ONLY));
                for (int i = 0; i < hitCount; i++)
                {
                    //Ignore the structure the plant stands on
                    if (_hits[i].collider.GetComponentInParent<BoatStructure>() != plant.GetComponentInParent<BoatStructure>())
                    {
                        // A building counts only if its collider starts more than 3 units above
                        // the origin. For example, an origin at y = 10 needs bounds.min.y above
                        // 13.
                        if (_hits[i].collider.bounds.min.y > origin.y + 3f)
                        {
                            buildingAbove = true;
                            break;
                        }
                    }
                }

                // The two building types read the same test in opposite ways.
                if (_type == PlantingGrowMultiplierType.BUILDING_ABOVE)
                {
                    return buildingAbove ? _multiplier : 1f;
                }
                if (_type == PlantingGrowMultiplierType.NO_BUILDING_ABOVE)
                {
                    return buildingAbove ? 1f : _multiplier;
                }
                return 1f;

            default:
                return 1f;
        }
    }
}
