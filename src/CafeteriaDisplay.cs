/*
 * Shows a cafeteria menu with today's and tomorrow's meal and lets the focused player claim a
 * fixed number of today's meal once per waiting period. SetMenu is called by
 * ShowCafeteriaDisplayInteractionResponse before focusing. It picks the meals from the
 * ItemCreator's current list and decides whether a claim is allowed by comparing the schedule time
 * with the last claim. UpdateFocused then grants the meal on the accept input and reports the
 * claim back to that response, which stores the new time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CafeteriaDisplay: UIFocusPiece
{
    public int _numberMealsToGive = 3;
    /// <summary>
    /// Waiting period in the units of DayScheduleManager._currentTime; a claim is allowed once the
    /// elapsed time since the last claim is at least this value.
    /// </summary>
    public float _timeBeforeNextAvailableMeal = 24f;
    [System.Serializable]
    public class Controls
    {
        public ConfigurableInput back;
        public LocalizedString backPrompt;
        public ConfigurableInput accept;
        public LocalizedString acceptPrompt;
    }
    public ItemCreator _menuSelectionTable;
    public Image _todaysMenuImage;
    public Image _tomorrowsMenuImage;
    public TextMeshProUGUI _todaysMenuItemText;
    public TextMeshProUGUI _tomorrowsMenuItemText;
    public TextMeshProUGUI _quantityText;
    public GameObject _greyOutClaimPrompt;
    public Controls _controls;
    public InputPromptControllerPiece _promptController;
    [HideInInspector]
    public Character _interactingCharacter;
    [HideInInspector]
    public ShowCafeteriaDisplayInteractionResponse _interactionResponse;
    private ItemData _todaysMeal;
    private ItemData _tomorrowsMeal;
    private System.Collections.Generic.List<ItemData> _allPossibleMeals;
    /// <summary>
    /// True only while the current menu allows a claim. It is reset after one claim, so repeated
    /// presses in the same visit grant nothing.
    /// </summary>
    bool _hasEnoughTimePastToAcquireMeal = false;
    protected override void OnFocused()
    {
        base.OnFocused();

        // Registers the back and accept prompts for their input types, then focuses the prompt
        // controller on the same controller as this piece.
        InputPromptControllerPiece.InputPromptSetting setting = new InputPromptControllerPiece.InputPromptSetting();
        setting.visible = true;
        setting.promptText = _controls.backPrompt;
        _promptController.SetSettings(_controls.back.inputType, setting);

        setting = new InputPromptControllerPiece.InputPromptSetting();
        setting.visible = true;
        setting.promptText = _controls.acceptPrompt;
        _promptController.SetSettings(_controls.accept.inputType, setting);

        base.OnFocused();
        
        _promptController.Focus(activeController);
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        if (_controls.accept.GetInputPositive(activeController))
        {
            if(_hasEnoughTimePastToAcquireMeal && _todaysMeal != null)
            {
                GameUtil.MainInventory.AddItem(_todaysMeal, _numberMealsToGive, false);
                AudioManager.PlaySound("UI", "Transaction");
                GameUtil.ActivityLog.SendItemCollectMessage(_todaysMeal, _numberMealsToGive);
                _interactionResponse.MealAcquired(_todaysMeal);
                _greyOutClaimPrompt.SetActive(true);
                // Clearing the flag and greying the prompt block a second claim until SetMenu runs
                // again and finds that enough time has passed.
                _hasEnoughTimePastToAcquireMeal = false;
            }
        }
    }

    /// <summary>
    /// Chooses today's and tomorrow's meals and whether claiming is allowed. With no possible meals
    /// it returns before changing any state or text.
    /// </summary>
    public void SetMenu(LastMealAcquiredInfo lastMealAcquiredInfo)
    {
        _allPossibleMeals = _menuSelectionTable.GetAllCurrentlyPossibleItems();
        if(_allPossibleMeals.Count == 0)
        {
            return;
        }
        
        // Never claimed: the first meal in the list is offered and can be claimed at once.
        if (lastMealAcquiredInfo.mealAcquired == null)
        {
            _greyOutClaimPrompt.SetActive(false);
            _hasEnoughTimePastToAcquireMeal = true;
            _todaysMeal = _allPossibleMeals[0];
            _tomorrowsMeal = GetNextMeal(_todaysMeal);
        }
        else
        {
            ItemData lastAcquiredMeal = lastMealAcquiredInfo.mealAcquired.item;
            // With the default 24: claimed at 10 and now 30, the elapsed 20 is below 24, so the
            // last meal is shown again, greyed out. At 34 the next meal becomes claimable.
            if(GameUtil.DayScheduleManager._currentTime - lastMealAcquiredInfo.timeAcquired >= _timeBeforeNextAvailableMeal)
            {
                _greyOutClaimPrompt.SetActive(false);
                _hasEnoughTimePastToAcquireMeal = true;
                _todaysMeal = GetNextMeal(lastAcquiredMeal);
                _tomorrowsMeal = GetNextMeal(_todaysMeal);
            }
            else
            {
                _greyOutClaimPrompt.SetActive(true);
                _hasEnoughTimePastToAcquireMeal = false;
                _todaysMeal = lastAcquiredMeal;
                _tomorrowsMeal = GetNextMeal(_todaysMeal);
            }
        }
        _quantityText.text = _numberMealsToGive.ToString();
        _todaysMenuImage.sprite = _todaysMeal.sprite;
        _todaysMenuItemText.text = _todaysMeal.displayName;
        _tomorrowsMenuImage.sprite = _tomorrowsMeal.sprite;
        _tomorrowsMenuItemText.text = _tomorrowsMeal.displayName;
    }

    /// <summary>
    /// Returns the meal after currentMeal in list order, wrapping to the first. A meal not in the
    /// list gives FindIndex -1, so index 0 is returned. With 3 meals and currentMeal at index 2,
    /// index 3 is out of range, so index 0 is returned.
    /// </summary>
    public ItemData GetNextMeal(ItemData currentMeal)
    {
        int indexOfTodaysMeal = _allPossibleMeals.FindIndex(p => p == currentMeal) + 1;
        if (_allPossibleMeals.Count - 1 >= indexOfTodaysMeal)
        {
            return _allPossibleMeals[indexOfTodaysMeal];
        }
        return _allPossibleMeals[0];
    }
}
