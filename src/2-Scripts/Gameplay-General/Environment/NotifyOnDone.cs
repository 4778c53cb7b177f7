/*
 * Tells subscribers when its GameObject is finished. It reports reusable when the object
 * deactivates itself or CanBeReused is called, and not reusable when the object is destroyed.
 */
using UnityEngine;

public class NotifyOnDone : MonoBehaviour
{
	public bool _manualReuseNotify;
	
    private void OnDisable()
    {
        // activeSelf filters out OnDisable calls caused by disabling only this component or by
        // deactivating a parent.
        if (!this._manualReuseNotify && !gameObject.activeSelf)
        {
            if (this.OnDoneNotify != null)
            {
                this.OnDoneNotify(base.gameObject, true);
            }
        }
    }
	
    private void OnDestroy()
    {
        if (this.OnDoneNotify != null)
        {
            this.OnDoneNotify(base.gameObject, false);
        }
    }
	
    public void CanBeReused()
    {
        if (this.OnDoneNotify != null)
        {
            this.OnDoneNotify(base.gameObject, true);
        }
    }
	
    public event NotifyOnDone.OnDoneHandler OnDoneNotify;
    public delegate void OnDoneHandler(GameObject go, bool isReusable);
}
