/*
 * Times how long the interact input is held in the charge state and writes the progress to the
 * MiningMinigame. It picks the next state trigger when the input is released or the swing time
 * runs out.
 */
using UnityEngine;

public class ChargePickaxe : BaseMiningState
{
    public string _successTrigger;
    public string _failTrigger;
    public string _tooShortFailTrigger;
    private float _startTime;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        _startTime = Time.time;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        miningMinigame.swingProgress = (Time.time - _startTime) / miningMinigame._swingTime;
        // Releasing below _minChargeToDamage fails as too short, with no swing. Otherwise Swing
        // receives the raw seconds held, because Swing divides by _swingTime itself.
        if (!miningMinigame.interactingCharacter._controller.GetAction(InputType.INTERACT))
        {
            if((Time.time - _startTime) / miningMinigame._swingTime < miningMinigame._minChargeToDamage)
            {
                animator.SetTrigger(_tooShortFailTrigger);
                GameUtil.DynamicHintSystem.ActivateHint(HintType.MINING_TUTORIAL_TOO_SHORT);
            }
            else
            {
                miningMinigame.Swing(Time.time - _startTime);
                animator.SetTrigger(_successTrigger);
            }
            miningMinigame.longFailCountInARow = 0;
        }
        else if (Time.time - _startTime > miningMinigame._swingTime)
        {
            // Holding past the swing time fails. The too-long hint shows from the second such
            // failure in a row.
            animator.SetTrigger(_failTrigger);
            miningMinigame.longFailCountInARow++;
            if(miningMinigame.longFailCountInARow > 1)
            {
                GameUtil.DynamicHintSystem.ActivateHint(HintType.MINING_TUTORIAL_TOO_LONG);
            }
        }
    }
}
