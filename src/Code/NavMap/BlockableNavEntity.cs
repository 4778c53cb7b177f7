/*
 * Base component for a map entity that can be blocked. The blocked flag drives a toggle table: the
 * table is toggled on while the entity is available and off while it is blocked. Awake makes sure
 * a static, never-sleeping Rigidbody2D exists, and Start syncs the toggles once.
 */
using UnityEngine;

public abstract class BlockableNavEntity : MonoBehaviour
{
    public ToggleTable toggleWhenAvailable;
    public bool _alwaysUpdateStateObjects;

    public virtual bool isActive => false;



    public virtual void Terminate() { }

    protected virtual void Awake()
    {
        if(GetComponent<Rigidbody2D>() == null)
        {
            var rb = gameObject.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Static;
            rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        }
    }

    protected virtual void Start()
    {
        UpdateStateObjects();
    }

    private bool _blocked;
    public virtual bool blocked
    {
        get
        {
            return _blocked;
        }
        set
        {
            if (value != _blocked)
            {
                _blocked = value;
                // While the entity is active, toggle changes are skipped unless
                // _alwaysUpdateStateObjects is set. Start or a later UpdateStateObjects call must
                // then bring the toggles in line.
                if ((!isActive || _alwaysUpdateStateObjects))
                {
                    UpdateStateObjects();
                }
            }
        }
    }
    public void UpdateStateObjects()
    {
        if (blocked)
        {
            toggleWhenAvailable.ToggleOff();
        }
        else
        {
            toggleWhenAvailable.ToggleOn();
        }
    }
}
