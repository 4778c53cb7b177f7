/*
 * Scrubs a particle system to explicit times so frames can be captured. Keypad plus advances
 * _framesToRender steps, one per rendered frame, and can capture an image at each step. Keypad
 * minus steps back once. Editing values in the inspector during play resimulates to _particleTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tool_ParticleManualTime : MonoBehaviour {
    public ParticleSystem _ps;
    public float _particleTime;
    public float _advanceTimeStep;
    public bool _captureOnAdvance;
    public Tool_BakingCapture _captureTool;
    public int _framesToRender;
    public TextMesh _text;

    // Use this for initialization
    void Start () {
        if (_ps == null) {
            _ps = GetComponent<ParticleSystem>();
        }
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.KeypadPlus)) {
            StartCoroutine(CaptureImageFrames());
        }

        if (Input.GetKeyDown(KeyCode.KeypadMinus)) {
            _particleTime -= _advanceTimeStep;
            // With restart set, Simulate replays from zero to _particleTime without child systems,
            // so each time always yields the same state.
            _ps.Simulate(_particleTime, false, true);
        }

    }

    private void OnValidate() {

        if (Application.isPlaying) {
            if (_ps != null) {
                _ps.Simulate(_particleTime, false, true);
            }
        }
    }

    IEnumerator CaptureImageFrames () {

        for (int i = 0; i < _framesToRender; i++) {
            _particleTime += _advanceTimeStep;
            _ps.Simulate(_particleTime, false, true);
            // The label shows the capture counter before this step's capture.
            _text.text = _captureTool.FileCounter.ToString();

            if (_captureOnAdvance) {
                _captureTool.CaptureImage();
            }

            // Waiting for the end of the frame puts each step one rendered frame apart.
            yield return new WaitForEndOfFrame();
        }

    }
}
