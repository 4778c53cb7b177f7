/*
 * Draws an outline for one target chosen through SetOutlinableToDraw: a child camera centred on
 * the target renders the target's renderers into an offscreen texture through a command buffer,
 * and a display object placed at the target shows that texture with a fading alpha. The work runs
 * from LutManager's BeforeRender event, subscribed in Start and removed in OnDestroy. On high
 * graphics quality the capture is also blurred in two passes and handed to the display material.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class OutlineRenderZone : MonoBehaviour
{
    private Camera _camera;
    private float _depth;

    public float differentPlaneZ = 3;

    /// <summary>
    /// rt1 holds the captured outline shown by the display; rt2 and rt3 hold the two blur passes.
    /// </summary>
    private RenderTexture rt1, rt2, rt3;

    public GameObject displayTemplate;

    public GameObject displayBlur;

    private Renderer    displayRenderer;
    private UnityEngine.Rendering.SortingGroup displaySortingGroup;

    private Material    lineMat;

    private Outlinable   previousClosest;
    /// <summary>
    /// Display alpha from 0 to 1, eased toward 1 while a target is shown and toward 0 otherwise.
    /// </summary>
    private float       transitionLerpVal;

    CommandBuffer commandBuffer;
    public Material outlineDrawMaterial,blur;

    /// <summary>
    /// Target last drawn; kept after the selection clears so the outline can fade out on it.
    /// </summary>
    private Outlinable lastOutlined;

    [NonSerialized]
    private Outlinable drawThisNow;

    private GameObject display;


    private void Awake()
    {
        _camera = GetComponentInChildren<Camera>();
        _depth  = _camera.depth;
        // Orthographic size is half the view height, so the capture spans this object's vertical
        // scale.
        _camera.orthographicSize = transform.localScale.y / 2f;
    }


    // Start is called before the first frame update
    void Start()
    {
        rt1 = new RenderTexture(512, 512, 0);
        rt2 = new RenderTexture(512, 512, 0);
        rt3 = new RenderTexture(512, 512, 0);

         _camera.targetTexture = rt1;

        GameUtil.LutManager.BeforeRender    += UpdateOutlineRenderZone;
    }

    private void InitializeDisplay()
    {
        display              = Instantiate(displayTemplate, transform) as GameObject;
        displaySortingGroup  = display.GetComponent<UnityEngine.Rendering.SortingGroup>();
        displayRenderer      = display.GetComponentInChildren<Renderer>();

        RenderingLayerMaskUpdater.SetupFor(displayRenderer.gameObject, true, false);

        // Renderer.material returns a per-renderer copy, which OnDestroy destroys.
        lineMat              = displayRenderer.material;
        lineMat.mainTexture  = rt1;

        display.layer        = LayerMask.NameToLayer("LightObject");
    }

    public void SetOutlinableToDraw(Outlinable outlinable)
    {
        drawThisNow = outlinable;
    }

    private void UpdateOutlineRenderZone()
    {
        if (display == null) {
            InitializeDisplay();
        }

        Outlinable closest          = drawThisNow;
        // Changing target, including to or from null, forces one draw below even when alpha is
        // near zero.
        bool       differentClosest = closest != lastOutlined;

        if (closest != null
            && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_INTERACTION_OUTLINES)
            && isActiveAndEnabled)
        {
            if (differentClosest)
            {
                closest.UpdateOutlinable();
                // A new target that is not equal to the old one restarts the fade from
                // transparent; an equal one continues the fade-in.
                if (!closest.IsEqualTo(lastOutlined))
                    transitionLerpVal   = 0;
                else
                    transitionLerpVal   = Mathf.Lerp(transitionLerpVal, 1, 5 * Time.deltaTime);
                lastOutlined        = closest;
            }
            else
            {
                // Each frame closes 5 * deltaTime of the gap, about 8% at 60 fps; fading out uses
                // twice that rate.
                transitionLerpVal   = Mathf.Lerp(transitionLerpVal, 1, 5 * Time.deltaTime);
            }
        }
        else
        {
            transitionLerpVal       = Mathf.Lerp(transitionLerpVal, 0, 10*Time.deltaTime);
        }


        // Drawing continues while alpha stays above 0.01, so a cleared selection keeps showing the
        // last target until it fades.
        if ((transitionLerpVal > 0.01f || differentClosest) && lastOutlined != null && lastOutlined.mainRenderer != null)
        {
            bool  fastTravel   = false;
            float yOff         = 0;
            Transform targetT   = lastOutlined.mainRenderer != null ? lastOutlined.mainRenderer.transform : lastOutlined.transform;
            Vector3 newCamPos   = targetT.position;
            newCamPos.z         = this.transform.position.z;

            // When this zone and the target lie on opposite sides of y = 800, fast-travel
            // placement is used; a target at or above 800 seen from below also has the display
            // renderer shifted down by 1000.
            if (transform.position.y >= 800 && targetT.position.y < 800)
            {
                fastTravel      = true;
            }
            else if (transform.position.y < 800 && targetT.position.y >= 800)
            {
                yOff            = -1000;
                fastTravel      = true;
            }

            _camera.transform.position = newCamPos;

            // Fast-travel placement applies only in the travel scene.
            if (!GameUtil.isInTravelScene)
                fastTravel      = false;

            // Normally the display joins the target's sorting group, layer, order and depth so it
            // sorts with the target; in fast travel it stays under this object on the Foreground
            // layer at differentPlaneZ.
            displaySortingGroup.transform.parent    = !fastTravel && lastOutlined.sortingGroupTransform != null ? lastOutlined.sortingGroupTransform : transform;
            displaySortingGroup.transform.rotation  = Quaternion.identity;
            displaySortingGroup.enabled             = true;
            displayRenderer.enabled                 = true;


            displaySortingGroup.sortingLayerName    = fastTravel ? "Foreground" : lastOutlined.sortingLayerName;
            displaySortingGroup.sortingOrder        = fastTravel ? 15000 : lastOutlined.orderInLayer;
            float zPos                              = fastTravel ? differentPlaneZ : lastOutlined.zPosition;

            displaySortingGroup.transform.position  = new Vector3(lastOutlined.pivotPoint.position.x+1.0f, lastOutlined.pivotPoint.position.y, zPos);
            displayRenderer.transform.position      = new Vector3(newCamPos.x, newCamPos.y+yOff, zPos);


            lineMat.SetFloat ("_Thickness",    lastOutlined.outlineScale );
            Color color = new Color(lastOutlined.OutlineColor.color.r, lastOutlined.OutlineColor.color.g, lastOutlined.OutlineColor.color.b, transitionLerpVal);
            // Non-interactable targets get a fixed colour with red at 20 instead of their outline
            // colour, keeping the same alpha.
            if (!lastOutlined._isInteractable)
            {
                color = new Color(20.0f, 0, 0, transitionLerpVal);
            }
            lineMat.SetColor("_ColorMult", color);

            RebuildCommandBuffer(lastOutlined);

            

            // The global OUTLINE_BLUR keyword follows the quality setting each frame, matching
            // whether rt3 is assigned below.
            if (UseHQVersion())
                Shader.EnableKeyword ("OUTLINE_BLUR");
            else
                Shader.DisableKeyword ("OUTLINE_BLUR");

            Graphics.ExecuteCommandBuffer (commandBuffer);

            if (UseHQVersion())
                lineMat.SetTexture("_BlurTex", rt3);

        }
        else
        {
            displaySortingGroup.enabled = false;
            displayRenderer.enabled = false;
        }

        previousClosest = closest;
    }


    /// <summary>
    /// Builds a fresh buffer every call: clear rt1 to transparent, then, if the target has
    /// renderers, draw each non-null one that ShouldRender accepts with its own shared material and
    /// this camera's matrices. With no renderers the buffer only clears, leaving rt1 empty.
    /// </summary>
    void RebuildCommandBuffer(Outlinable OutlinableToDraw)
    {
        
        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Draw Outlines";

        RenderTargetIdentifier tempBuffer  = new RenderTargetIdentifier(rt1);
        commandBuffer.SetRenderTarget(tempBuffer);
        commandBuffer.ClearRenderTarget(true, true, Color.clear, 1);

        if (OutlinableToDraw == null || OutlinableToDraw.outlineTheseRenderers == null || OutlinableToDraw.outlineTheseRenderers.Length == 0)
            return;

        commandBuffer.SetViewProjectionMatrices(_camera.worldToCameraMatrix, _camera.projectionMatrix);

        for (int j = 0; j < OutlinableToDraw.outlineTheseRenderers.Length; ++j)
        {
            if (OutlinableToDraw.outlineTheseRenderers[j] != null && OutlinableToDraw.ShouldRender(OutlinableToDraw.outlineTheseRenderers[j]))
            {
                commandBuffer.DrawRenderer(OutlinableToDraw.outlineTheseRenderers[j], OutlinableToDraw.outlineTheseRenderers[j].sharedMaterial);
            }
        }

        if (UseHQVersion())
        {
            RenderTargetIdentifier bufferBlurr1  = new RenderTargetIdentifier(rt2);
            RenderTargetIdentifier bufferBlurr2  = new RenderTargetIdentifier(rt3);
            // High quality blurs rt1 into rt2 with pass 1, then rt2 into rt3 with pass 0; rt3
            // becomes the display's _BlurTex.
            commandBuffer.Blit(rt1, bufferBlurr1, blur, 1);
            commandBuffer.Blit(rt2, bufferBlurr2, blur, 0);
        }


        
    }
        

    private void OnDestroy()
    {
        rt1.Release();
        rt2.Release();
        rt3.Release();
        Destroy(lineMat);

        if (GameUtil.LutManager) {
            GameUtil.LutManager.BeforeRender    -= UpdateOutlineRenderZone;
        }
    }
    private bool UseHQVersion()
    {
        return GameUtil.GraphicsQualitySetting == GraphicsQuality.HIGH;
    }
}
