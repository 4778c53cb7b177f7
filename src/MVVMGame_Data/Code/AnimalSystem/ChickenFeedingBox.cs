/*
 * Shows how full the chicken feeder is by scaling the grain sprite's height to the container's
 * fill fraction. It publishes the empty state through the TEMP_CHICKEN_FEEDER_EMPTY game flag,
 * which pauses chick growth in AnimalStateManager. It also hides the refill interaction while the
 * feeder is full.
 */
using UnityEngine;


public class ChickenFeedingBox : MonoBehaviour
{
    public SpriteRenderer _grains;
    public float _spriteMin = 0.3f;
    public float _spriteMax = 3.1f;

    public Container _container;
    public GameObject _interaction;


    bool _justStarted = true;


    void OnEnable()
    {
        _container.InventoryChanged += InventoryChangedCallback;
        InventoryChangedCallback();
    }

	void Update()
	{
        // Refreshes one extra time, on the first frame the container holds any stack, and never
        // again after that.
        if(_justStarted && _container.GetStackCount() > 0 )
        {
            InventoryChangedCallback();
            _justStarted = false;
        }

	}


	void OnDisable()
    {
        _container.InventoryChanged -= InventoryChangedCallback;
    }


    private void InventoryChangedCallback()
    {
        int countFoodItem = 0;
        foreach (ItemStack itemStack in _container.GetItems())
        {
            countFoodItem += itemStack.Quantity;
        }

        // Uses the fraction of all slots. For example, capacity 4 with stacks of 10 gives 40
        // slots; 2 items give 0.05, a height of 0.155, which is raised below to the 0.3 minimum.
        float spriteValue = Mathf.Clamp01(countFoodItem / (float)(_container._capacity * _container._maxStackSize));

        _grains.size = new Vector2(_grains.size.x, _spriteMax * spriteValue);

        if(_grains.size.y < _spriteMin)
        {
            _grains.size = new Vector2(_grains.size.x, _spriteMin);
        }

        // A full feeder hides the interaction and clears the empty flag. An empty one shows the
        // interaction and sets the flag, and anything in between shows it and clears the flag.
        if(spriteValue == 1)
        {
            _interaction.SetActive(false);
            GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_CHICKEN_FEEDER_EMPTY);
            return;
        }

        _interaction.SetActive(true);

        if (spriteValue == 0)
        {
            GameFlagManager.GetInstance().AddFlag(GameFlag.TEMP_CHICKEN_FEEDER_EMPTY);
            return;
        }

        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_CHICKEN_FEEDER_EMPTY);
    }
}
