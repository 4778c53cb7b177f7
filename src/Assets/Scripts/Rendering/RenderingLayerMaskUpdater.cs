/*
 * Tracks whether a GameObject's rendering layer mask needs recalculating and reports this to the
 * CameraLutLayerManagerRenderer on the LUT manager, with which it registers in Start. An update is
 * due when the object was marked dirty, or, for continuous updaters, when its world z moved since
 * the last MarkUpdated. SetupFor adds or reuses the component and decides whether to mark it
 * dirty.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class RenderingLayerMaskUpdater : MonoBehaviour
{
    /// <summary>
    /// On an active object Awake runs inside AddComponent, so the transform is cached before
    /// SetupFor reads it.
    /// </summary>
    private void Awake()
    {
        _transform = transform;
    }

    public void Start()
    {
        _lutLayerManagerRenderer = GameUtil.LutManager ? GameUtil.LutManager.GetComponent<CameraLutLayerManagerRenderer>() : null;
        if (_lutLayerManagerRenderer)
        {
            _lutLayerManagerRenderer.RegisterRenderingLayerMaskUpdater(this, needsContinuousUpdate);
        }
    }

    public void OnDestroy()
    {
        if (_lutLayerManagerRenderer)
        {
            _lutLayerManagerRenderer.UnregisterRenderingLayerMaskUpdater(this);
        }
    }

    /// <summary>
    /// Answers and consumes the due update in one call: a true result has already reset isDirty and
    /// recorded the current z.
    /// </summary>
    public bool PerformLayerMasksUpdateCheck()
    {
        if (isDirty || (needsContinuousUpdate && _transform.position.z != lastZ))
        {
            MarkUpdated();
            return true;
        }
        return false;
    }

    public void MarkUpdated()
    {
        isDirty = false;
        lastZ = _transform.position.z;
    }

    /// <summary>
    /// Re-registers with the manager unless the updater is continuous and stays so. Before Start
    /// has run there is no manager yet, so only the field is set, and Start then registers with
    /// that value.
    /// </summary>
    private void SetNeedsContinuousUpdate(bool needsContinuousUpdate)
    {
        if (_lutLayerManagerRenderer != null)
        {
            if (!needsContinuousUpdate || !this.needsContinuousUpdate)
            {
                _lutLayerManagerRenderer.RegisterRenderingLayerMaskUpdater(this, needsContinuousUpdate);
            }
        }

        this.needsContinuousUpdate = needsContinuousUpdate;
    }

    public static void SetupFor(GameObject gameObject, bool needsContinuousUpdate = false, bool onlyDirtyIfZChanged = false)
    {
        RenderingLayerMaskUpdater renderingLayerMaskUpdater = gameObject.GetComponent<RenderingLayerMaskUpdater>();
        bool alreadyHadUpdater = renderingLayerMaskUpdater != null;

        if (!alreadyHadUpdater)
        {
            renderingLayerMaskUpdater = gameObject.AddComponent<RenderingLayerMaskUpdater>();
        }

        // Only an existing, non-continuous updater asked to react to z alone keeps its state,
        // becoming dirty only if z differs from the last recorded value; every other call marks it
        // dirty.
        if (!needsContinuousUpdate & onlyDirtyIfZChanged & alreadyHadUpdater)
        {
            if (!renderingLayerMaskUpdater.isDirty)
            {
                renderingLayerMaskUpdater.isDirty = renderingLayerMaskUpdater.lastZ != renderingLayerMaskUpdater._transform.position.z;
            }
        }
        else
        {
            renderingLayerMaskUpdater.isDirty = true;
        }

        if (renderingLayerMaskUpdater.isDirty)
        {
            renderingLayerMaskUpdater.SetNeedsContinuousUpdate(needsContinuousUpdate);
        }
    }

    /// <summary>
    /// Starts true so that a newly added updater reports one update.
    /// </summary>
    [HideInInspector]
    public bool isDirty = true;

    public bool needsContinuousUpdate;

    /// <summary>
    /// World z at the last MarkUpdated, the value compared against for continuous updates and for
    /// onlyDirtyIfZChanged setup.
    /// </summary>
    public float lastZ;

    private Transform _transform;

    private CameraLutLayerManagerRenderer _lutLayerManagerRenderer;
}
