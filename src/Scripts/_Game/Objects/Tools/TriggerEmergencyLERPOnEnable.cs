/*
 * On each enable, points the cat's behaviour target at this object and adds the EMERGENCY_LERP
 * flag.
 */
using UnityEngine;

public class TriggerEmergencyLERPOnEnable : MonoBehaviour
{

    void OnEnable()
    {
        GameUtil.CatCharacter._behaviourManager.behaviourTarget = transform.position;
        GameUtil.CatCharacter._behaviourManager.AddBehaviourFlag(BehaviourFlag.EMERGENCY_LERP);
    }
    
}
