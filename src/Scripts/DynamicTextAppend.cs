/*
 * Cycles a suffix from _changingAppends on the end of a TextMesh, a TMP_Text, or both, every
 * _timeBetweenChange seconds. OnEnable strips the suffix at the current index and restarts from
 * the first. Update strips the current suffix, advances the index with wraparound and appends the
 * next one. Both components share one index and timer, and _changingAppends must be non-empty or
 * the indexing throws.
 */
using UnityEngine;
using TMPro;

public class DynamicTextAppend : MonoBehaviour
{
    public TextMesh _textMesh;
    public TMP_Text _textMeshPro;
    public string[] _changingAppends;

    public float _timeBetweenChange = 1.0f;

    private int _usedIndex = 0;
    private float _lastChangeTime;

    private void OnEnable()
    {
        if(_textMesh != null)
        {
            // TrimEnd treats the suffix as a set of characters and strips every trailing character
            // in that set. With appends ".", ".." and "...", all trailing dots go whichever one is
            // current.
            _textMesh.text = _textMesh.text.TrimEnd(_changingAppends[_usedIndex].ToCharArray()); // Remove the last text append
            _lastChangeTime = Time.realtimeSinceStartup;
            // The index is reset only after trimming, because the trim needs the suffix left from
            // the last cycle.
            _usedIndex = 0;
            _textMesh.text = _textMesh.text + _changingAppends[_usedIndex]; // Update the text
        }

        if(_textMeshPro != null)
        {
            _textMeshPro.text = _textMeshPro.text.TrimEnd(_changingAppends[_usedIndex].ToCharArray()); // Remove the last text append
            _lastChangeTime = Time.realtimeSinceStartup;
            _usedIndex = 0;
            _textMeshPro.text = _textMeshPro.text + _changingAppends[_usedIndex]; // Update the text
        }
    }

    private void Update()
    {
        // realtimeSinceStartup keeps advancing when timeScale is 0, so the cycle continues while
        // the game is paused. With the default of 1, the suffix changes roughly once per second.
        if(Time.realtimeSinceStartup - _lastChangeTime > _timeBetweenChange)
        {
            if (_textMesh != null)
            {
                _textMesh.text = _textMesh.text.TrimEnd(_changingAppends[_usedIndex].ToCharArray()); // Remove the last text append            
            }
            if (_textMeshPro != null)
            {
                _textMeshPro.text = _textMeshPro.text.TrimEnd(_changingAppends[_usedIndex].ToCharArray()); // Remove the last text append
            }
            _lastChangeTime = Time.realtimeSinceStartup;
            _usedIndex++;
            // With three appends the index runs 0, 1, 2, 0.
            if(_usedIndex == _changingAppends.Length)
            {
                _usedIndex = 0;
            }
            if (_textMesh != null)
            {
                _textMesh.text = _textMesh.text + _changingAppends[_usedIndex]; // Update the text            
            }
            if (_textMeshPro != null)
            {
                _textMeshPro.text = _textMeshPro.text + _changingAppends[_usedIndex]; // Update the text
            }
        }
    }
}
