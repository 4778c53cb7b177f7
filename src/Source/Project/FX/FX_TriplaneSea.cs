/*
 * Places the mid and back wave layers relative to the boat using the vertical gap between the
 * horizon and the boat. It fades the wave material by the exploration camera's zoom and shows the
 * gap as an on-screen label.
 */
using System.Collections.Generic;
using UnityEngine;

public class FX_TriplaneSea : MonoBehaviour
{

    public List<ParticleSystem> _particleWaveLayers;
    public Transform _midWaves;
    public Transform _backWaves;
    public Transform _horizonRP;
    public Transform _boatRP;
    public AnimationCurve _midAnchor;
    public AnimationCurve _backAnchor;
    public Material _waveMaterial;
    public AnimationCurve _waveFadeByZoom;

    float SeaplaneTilt;

    void OnEnable()
    {
        // Each particle layer is pre-simulated for 200 seconds on enable, so the waves appear
        // already populated instead of building up.
        foreach (ParticleSystem ps in _particleWaveLayers)
        {
            ps.Play();
            ps.Simulate(200, true, true);
            ps.Play();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // For example, horizon y 10 and boat y 4 give a tilt of 6, and each layer is placed at the
        // boat's y plus its curve value at 6.
        SeaplaneTilt = _horizonRP.position.y - _boatRP.position.y;

        Vector3 midAlt = _midWaves.position;
        midAlt.y = _boatRP.position.y + _midAnchor.Evaluate(SeaplaneTilt);
        _midWaves.position = midAlt;
        Vector3 backAlt = _backWaves.position;
        backAlt.y = _boatRP.position.y + _backAnchor.Evaluate(SeaplaneTilt);
        _backWaves.position = backAlt;

        Color c = Color.white;
        c.a = _waveFadeByZoom.Evaluate(GameUtil.ExplorationCamera.ZoomFactor);
        _waveMaterial.SetColor("_ColorMult", c);
    }

    void OnGUI()
    {
        // The label sits at y 256. Its height and font size are 2% of the screen height in integer
        // math, so 1080 gives 21.
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 256, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(.5f, 0.0f, 0.0f, 1.0f);
        string text = "Seaplane tilt: " + SeaplaneTilt.ToString();
        GUI.Label(rect, text, style);
    }
}
