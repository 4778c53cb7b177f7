/*
 * Swaps a BaseBehaviour's animation to follow its spirit's mood state. Awake resolves the spirit,
 * caches the behaviour's original animation and subscribes to mood changes. Enabling and every
 * mood change then re-run OnMoodChanged. It picks the first matching entry in _moodsToAnimations,
 * or else falls back to an agenda clip or the original animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeBehaviourAnimationWithMood : MonoBehaviour
{
  public List<ChangeBehaviourAnimationWithMood.MoodToAnimationDefine> _moodsToAnimations = new List<ChangeBehaviourAnimationWithMood.MoodToAnimationDefine>();
  public SpiritType _spiritType;
  private SpiritState _state;
  private BaseBehaviour _behaviour;
  private BehaviourAnimation _baseAnimation;
  private BehaviourAnimation _overrideAnimation = new BehaviourAnimation();

  private void Awake()
  {
    // NONE means the type is taken from a SpiritManager in a parent, so one must exist in that
    // case.
    if (this._spiritType == SpiritType.NONE)
      this._spiritType = this.GetComponentInParent<SpiritManager>()._type;
    this._state = SpiritsStateManager.GetInstance().GetSpiritState(this._spiritType);
    this._behaviour = this.GetComponent<BaseBehaviour>();
    this._baseAnimation = this._behaviour._animation;
    this._state.SpiritMoodChanged += new System.Action<float, MoodBuffStateChange>(this.OnMoodChanged);
  }

  private void OnEnable()
  {
    this.OnMoodChanged(0.0f, MoodBuffStateChange.RENEWAL);
  }

  private void OnDestroy()
  {
    this._state.SpiritMoodChanged -= new System.Action<float, MoodBuffStateChange>(this.OnMoodChanged);
  }

  /// <summary>
  /// The mood argument is unused, and the stored mood state is compared instead. Entries are tried
  /// in order and the first match wins. Each non-matching entry writes the fallback, so with no
  /// match the fallback is what remains; an empty list leaves the animation unchanged.
  /// </summary>
  public void OnMoodChanged(float mood, MoodBuffStateChange stateChange)
  {
    MoodState spiritMoodState = SpiritsStateManager.GetInstance().GetSpiritMoodState(this._spiritType);
    foreach (ChangeBehaviourAnimationWithMood.MoodToAnimationDefine moodToAnimation in this._moodsToAnimations)
    {
      if (GameUtil.UseComparisonOperator((int) spiritMoodState, (int) moodToAnimation.moodState, moodToAnimation.comparisonOperator))
      {
        this._behaviour._animation = moodToAnimation.animation;
        break;
      }
      if (this._behaviour._manager && this._behaviour._manager._character._agenda.activeEntry != null && !string.IsNullOrEmpty(this._behaviour._manager._character._agenda.activeEntry.GetAnimationName()))
      {
        this._overrideAnimation.clipId = this._behaviour._manager._animator.Library.GetClipIdByName(this._behaviour._manager._character._agenda.activeEntry.GetAnimationName());
        // A clip id of -1 falls back to the original animation. Otherwise the shared
        // _overrideAnimation instance carries the looked-up id.
        this._behaviour._animation = this._overrideAnimation.clipId != -1 ? this._overrideAnimation : this._baseAnimation;
      }
      else
        this._behaviour._animation = this._baseAnimation;
    }
  }

  [System.Serializable]
  public struct MoodToAnimationDefine
  {
    public MoodState moodState;
    public ComparisonOperator comparisonOperator;
    public BehaviourAnimation animation;
  }
}
