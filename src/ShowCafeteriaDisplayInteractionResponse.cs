/*
 * Opens the cafeteria display when a character interacts, and keeps the item and time of the last
 * claimed meal, which is saved and loaded through DataSerializer. The display reports each claim
 * back through MealAcquired. The interaction ends when the display piece is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class LastMealAcquiredInfo
{
    public SerializableItemData mealAcquired;
    public float timeAcquired;
    public LastMealAcquiredInfo(SerializableItemData mealAcquired, float timeAcquired)
    {
        this.mealAcquired = mealAcquired;
        this.timeAcquired = timeAcquired;
    }

    
    /// <summary>
    /// No meal and a time of 0 stand for "never claimed", which SetMenu treats as claimable right
    /// away.
    /// </summary>
    public LastMealAcquiredInfo()
    {
        mealAcquired = null;
        timeAcquired = 0;
    }
}

public class ShowCafeteriaDisplayInteractionResponse : InteractionResponse, ISerializable
{
    public CafeteriaDisplay _display;
    public UnityEvent OnMealAcquired;
    public LastMealAcquiredInfo _lastMealAcquiredInfo;
    protected override void OnInteractionStart()
    {
        _display._interactingCharacter = interactingCharacter;
        _display._interactionResponse = this;
        // The menu is set before focusing and showing, so the display opens with today's meal and
        // the claim state already chosen.
        _display.SetMenu(_lastMealAcquiredInfo);
        _display.Focus(interactingCharacter._controller);
        _display.Show();
        _display.PieceHidden += Terminate;
    }

    public void MealAcquired(ItemData meal)
    {
        // Stores the schedule time of the claim so the next SetMenu can measure the waiting period
        // from it.
        _lastMealAcquiredInfo = new LastMealAcquiredInfo(meal, GameUtil.DayScheduleManager._currentTime);
        OnMealAcquired.Invoke();
        GameUtil.EventManager.FireEvent(GameEventType.CLAIMED_CAFETERIA_FOOD, new GenericGameEventParams(meal.name));
    }

    protected override void OnInteractionEnd()
    {
        _display.Hide();
        _display.UnFocus();
    }

    /// <summary>
    /// Runs when the display piece is hidden; the running check skips ending an interaction that
    /// has already ended.
    /// </summary>
    void Terminate()
    {
        if (running)
        {
            InteractEnd();
        }
    }

    public byte[] Serialize()
    {
        return DataSerializer.Serialize(_lastMealAcquiredInfo);
    }

    public void Deserialize(byte[] data)
    {
       _lastMealAcquiredInfo = DataSerializer.Deserialize<LastMealAcquiredInfo>(data);
    }

    public void NewSerializable()
    {
        // Resets to the never-claimed state.
        _lastMealAcquiredInfo = new LastMealAcquiredInfo();
    }
}
