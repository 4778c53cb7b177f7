// A place in the world that agenda entries target by its AgendaTarget; registered with GameUtil.AgendaTargetManager while enabled.
using UnityEngine;

public class WorldAgendaTarget : MonoBehaviour
{
    public AgendaTarget agendaTarget;
    public Interaction _interactWith;
    public bool _exclusive = true;

    protected virtual void OnEnable()
    {
        GameUtil.AgendaTargetManager.Register(this);
    }

    protected virtual void OnDisable()
    {
        GameUtil.AgendaTargetManager.Unregister(this);
    }
}
