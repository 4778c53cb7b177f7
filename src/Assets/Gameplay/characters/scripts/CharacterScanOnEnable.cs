/*
 * Enables or disables groups of objects depending on which characters overlap a scan collider.
 * Scan collects Characters from the overlapping colliders, evaluates each Trigger's conditions in
 * list order and gathers the objects of the triggers that fire. Every object named by any trigger
 * is then set active only if it was gathered. Scanning runs on each enable and, when
 * _keepScanningUntilDisabled is set, every frame; in FireFirstTrue mode only the first firing
 * trigger contributes.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterScanOnEnable : MonoBehaviour {

    public Collider2D _scanArea;

    [Tooltip("List of triggers that fire if all conditions are met")]
    public List<Trigger> _triggers = new List<Trigger>();

    [Tooltip("The max number of colliders that are scanned. Lower is more performant.")]
    public int _maxScanSize = 5;

    public enum Type {
        FireAll,
        FireFirstTrue
    }

    [Tooltip("How should the triggers be executed")]
    public Type type;

    public bool _keepScanningUntilDisabled;

    private void OnEnable() {
        Scan();
    }

    private void Update() {
        if (_keepScanningUntilDisabled) {
            Scan();
        }
    }

    void Scan() {
        if (_scanArea == null) {
            Debug.Log("Scan Area Required", gameObject);
            return;
        }

        // Allocated anew on each scan; unused slots stay null and are skipped below.
        Collider2D[] groundedColliders = new Collider2D[_maxScanSize];
        _scanArea.OverlapCollider(new ContactFilter2D(), groundedColliders);

        List<Character> characters = new List<Character>();

        foreach (var collider in groundedColliders) {
            if (collider == null) {
                continue;
            }

            // A character with several colliders in range is added once per collider; the
            // duplicates do not change any condition result.
            var groundManager = collider.GetComponentInParent<Character>();
            if (groundManager != null) {
                characters.Add(groundManager);
            }
        }


        HashSet<GameObject> toEnable = new HashSet<GameObject>();

        foreach (var trigger in _triggers) {

            bool fire = trigger.ConditionsMet(characters);

            if (fire) {
                foreach (var obj in trigger.enabledIfConditionsMet) {
                    toEnable.Add(obj);
                }

                if (type == Type.FireFirstTrue) {
                    break;
                }
            }
        }

        // Objects of triggers that did not fire are turned off, but an object that is also listed
        // by a firing trigger stays on; SetActive is called only when the state changes.
        foreach (var trigger in _triggers) {
            foreach (var obj in trigger.enabledIfConditionsMet) {
                bool active = toEnable.Contains(obj);
                if (obj.activeSelf != active) {
                    obj.SetActive(active);
                }
            }
        }
    }

    [System.Serializable]
    public struct Trigger {
        [Tooltip("A condition that is required for this trigger to fire")]
        public List<Condition> conditions;

        public List<GameObject> enabledIfConditionsMet;

        /// <summary>
        /// All conditions are combined with AND, so an empty condition list makes the trigger fire.
        /// </summary>
        public bool ConditionsMet(IEnumerable<Character> characters) {
            bool mustPass = true;
            foreach (var condition in conditions) {
                mustPass &= condition.Passes(characters);
            }

            return mustPass;
        }
    }

    [System.Serializable]
    public struct Condition {

        public enum Type {
            AllMustPass,
            AtLeastOneMustPass,
            AlwaysTrue
        }

        [Tooltip("Which characters must pass this condition")]
        public Type conditionType;

        [Tooltip("Whether or not a character must be grounded to pass this condition")]
        public bool mustBeGrounded;

        [Tooltip("Character must be one of these character types to pass this condition")]
        public List<CharacterType> validCharacterTypes;

        [Tooltip("Character will fail the condition immediately if it is one of these")]
        public List<CharacterType> invalidCharacterTypes;

        /// <summary>
        /// With no characters in range, every type except AlwaysTrue returns false.
        /// </summary>
        public bool Passes(IEnumerable<Character> characters) {
            if (conditionType == Type.AlwaysTrue) {
                return true;
            }

            bool hasCharacterPassed = false;

            foreach (var c in characters) {
                // Set for any character that is checked, whether or not it passes.
                hasCharacterPassed = true;

                bool pass = true;
                // If the character has no physics manager, the grounded requirement is not
                // checked.
                if (mustBeGrounded && c._physicsManager != null) {
                    pass &= c._physicsManager.isGrounded;
                }

                // An empty validCharacterTypes list makes every character fail.
                pass &= validCharacterTypes.Contains(c._characterType);
                pass &= !invalidCharacterTypes.Contains(c._characterType);

                if (conditionType == Type.AtLeastOneMustPass && pass) {
                    return true;
                } else if (conditionType == Type.AllMustPass && !pass) {
                    return false;
                }
            }

            // Reached only when no character caused an early return: for AtLeastOneMustPass that
            // means none passed, and for AllMustPass that all of them did.
            if (conditionType == Type.AtLeastOneMustPass && hasCharacterPassed) {
                return false;
            } else if (conditionType == Type.AllMustPass && hasCharacterPassed) {
                return true;
            }

            return false;
        }
    }


}
