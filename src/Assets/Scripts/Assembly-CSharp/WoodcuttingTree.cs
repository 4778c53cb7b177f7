/*
 * Counts saw strokes on a tree. The stroke that reaches _strokesToCut plays the fall sound; after
 * _despawnDelay seconds the visual is hidden and TreeDespawned is raised.
 */
using System;
using System.Collections;
using UnityEngine;

public class WoodcuttingTree : MonoBehaviour
{
    public AudioManager _audioManager;
    [Tooltip("The number of full saw strokes needed to cut the tree down")]
    public int _strokesToCut = 10;
    [Tooltip("Seconds between the tree falling and it despawning")]
    public float _despawnDelay = 1f;
    [Tooltip("Hidden once the tree despawns")]
    public GameObject _treeVisual;

    public event Action TreeDespawned;

    private int _strokes;

    public bool intact
    {
        get { return _strokes < _strokesToCut; }
    }

    public void SawStep(int direction)
    {
        // Strokes after the tree is down are ignored, so the fall and despawn happen once.
        if (!intact)
        {
            return;
        }
        _strokes++;
        // With the default 10, the tenth call starts the despawn; with _strokesToCut at zero or
        // less the tree is never intact.
        if (!intact)
        {
            _audioManager.PlaySound("Woodcutting_Fall");
            StartCoroutine(Despawn());
        }
    }

    private IEnumerator Despawn()
    {
        yield return new WaitForSeconds(_despawnDelay);
        if (_treeVisual != null)
        {
            _treeVisual.SetActive(false);
        }
        TreeDespawned?.Invoke();
    }
}
