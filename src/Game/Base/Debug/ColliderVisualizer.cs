/*
 * Holds settings for showing 2D box and polygon colliders: a colour and handle flag per layer, a
 * fallback colour and update switches.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColliderVisualizer : MonoBehaviour
{
    [System.Serializable]
    public class LayerColorDefine
    {
        public LayerType layer;
        /// <summary>
        /// Saturation and value are fixed at full, so each new entry gets a random vivid hue.
        /// </summary>
        public Color col = Random.ColorHSV(0f, 1f, 1f, 1f, 1f, 1f);
        public bool drawHandle;
    }

    public List<BoxCollider2D> _boxes;
    public List<PolygonCollider2D> _polys;
    public LayerColorDefine[] _layers;
    public bool _autoUpdate;
    public bool _ignoreUndefinedCollidersWhenUpdating;
    public Color _defaultColor = Color.white;
    
}
