/*
 * Makes a world agenda target advertise its configured agendaTarget only while the linked planting
 * grower's plant qualifies; otherwise agendaTarget is set to -1 cast to AgendaTarget. The grower's
 * ProgressVisualChanged event drives the re-check, and OnEnable runs it once straight away for the
 * current state.
 */
using System;
using UnityEngine;

public class PlantAgendaTarget : WorldAgendaTarget
{
    public enum CheckTarget
    {
        SEED,
        GROWS_INTO
    };

    public PlantingMinigameGrower _plantingMinigameGrower;
    [Tooltip("This is a OR")]
    public ItemProperty[] _requiredPossessedProperties;
    [Tooltip("This is a AND")]
    public ItemProperty[] _requiredAbsentProperties;
    public CheckTarget _checkTarget;
    public float _requiredProgress;

    /// <summary>
    /// The configured value, captured in Awake before any check can overwrite agendaTarget.
    /// </summary>
    private AgendaTarget _validTarget;

    private void Reset()
    {
        // Editor Reset fills the grower from the parents when the component is added.
        _plantingMinigameGrower = GetComponentInParent<PlantingMinigameGrower>();
    }

    private void Awake()
    {
        _validTarget = agendaTarget;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    
        _plantingMinigameGrower.ProgressVisualChanged += OnProgressVisualChanged;
        
        // growsInto is passed as null when the seed has no planting data, which fails a GROWS_INTO
        // check.
        OnProgressVisualChanged(_plantingMinigameGrower.growingSeed.progress, _plantingMinigameGrower.growingSeed.fromItem, _plantingMinigameGrower.growingSeed.plantingData ? _plantingMinigameGrower.growingSeed.plantingData.growsInto : null);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        _plantingMinigameGrower.ProgressVisualChanged -= OnProgressVisualChanged;
    }

    private void OnProgressVisualChanged(float progress, ItemData seed, ItemData growsInto)
    {
        ItemData target = _checkTarget == CheckTarget.GROWS_INTO ? growsInto : seed;

        bool valid = false;
        
        // For example, with possessed {A, B} and absent {C}, an item with {B} passes, one with {B,
        // C} fails and one with {D} fails; an empty possessed list accepts any item.
        if (target != null && progress >= _requiredProgress)
        {
            if (_requiredPossessedProperties.Length > 0)
            {
                foreach (var requiredPossessedProperty in _requiredPossessedProperties)
                {
                    if (target.properties.Contains(requiredPossessedProperty))
                    {
                        valid = true;
                        break;
                    }
                }
            }
            else
            {
                valid = true;
            }
      

            if (valid)
            {
                foreach (var requiredAbsentProperty in _requiredAbsentProperties)
                {
                    if (target.properties.Contains(requiredAbsentProperty))
                    {
                        valid = false;
                        break;
                    }
                }
            }
        }

        agendaTarget = valid ? _validTarget : (AgendaTarget)(-1);
    }
}
