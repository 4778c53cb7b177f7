/*
 * Adds a game flag while the boat is inside this collider and removes it on exit; _condition
 * decides whether the trigger counts as active.
 */
using UnityEngine;

[RequireComponent( typeof( Collider2D ) )]
public class NavFlagWhenBoatInTrigger : MonoBehaviour, INavBoatTrigger
{
    public GameFlag _gameFlag;
    public EventCondition _condition;

    #region INavBoatTrigger Interface

    public void NavOnTriggerEnter()
    {
        GameFlagManager.GetInstance().AddFlag( _gameFlag, true );
    }

    public void NavOnTriggerExit()
    {
        GameFlagManager.GetInstance().RemoveFlag( _gameFlag );
    }

    public bool NavBoatTriggerIsActive()
    {
        return _condition.Evaluate();
    }

    #endregion
}
