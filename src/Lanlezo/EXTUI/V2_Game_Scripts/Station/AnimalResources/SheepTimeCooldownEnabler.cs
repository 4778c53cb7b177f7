using UnityEngine;

public class SheepTimeCooldownEnabler : StoppableTimeCooldownEnabler
{
    public void StartCooldown(AnimalResourceState resourceState)
    {
        //Starts the cool down when the sheep has becom shareed but not before
        //Makes sure that when the cooldown is stopped and restarted the cooldown does not start until the sheep is sheared
        if (this.CooldownStopped && resourceState == AnimalResourceState.SHEEP_SHEARED)
            this._cooldownStartTime = GameUtil.DayScheduleManager._currentTime;

        // CooldownStopped is cleared and saved whatever the state. A later call therefore sets no
        // start time until the cooldown is stopped again.
        this.CooldownStopped = false;
        this.Save();
    }

    /// <summary>
    /// Turns on the given spawner and every spawner sharing its _timeElapsedRequired id; none are
    /// turned off.
    /// </summary>
    public override void EnableTimeDefine(TimeDefine bestTimeDefine)
    {
        for (int i = 0; i < this._timeSpawners.Count; i++)
        {
            if (this._timeSpawners[i] == bestTimeDefine || this._timeSpawners[i]._timeElapsedRequired.id == bestTimeDefine._timeElapsedRequired.id)
                this._timeSpawners[i].Toggle(true);
        }
    }
}
