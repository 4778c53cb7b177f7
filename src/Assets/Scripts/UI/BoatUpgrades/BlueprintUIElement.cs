/*
 * A standalone component that fills a blueprint card from data with SetData: sprite, name, glim
 * cost and item requirements.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;
using UnityEngine.SceneManagement;


public class BlueprintUIElement : MonoBehaviour
{
    public Image _image;
    public TMP_Text _title;
    public TMP_Text _cost;
    public Color _notEnoughGlimColor;
    public RequirementDisplayComponent _itemRequirementTemplate;
    public Transform _requirementsContainer;

    private Color _baseColor;

    private void Awake()
    {
        // Captured in Awake so SetData can reset the cost color before tinting it.
        _baseColor = _cost.color;   
    }

    public void SetData(BoatBuildingData data)
    {
        _image.sprite = data._blueprintSprite;
        _title.text = data._componentNameLOC;
        _cost.color = _baseColor;

        // Example: a cost of 120 against 100 glims is tinted; a cost of zero or less shows FREE.
        if (data.GetGlimCost() > 0)
        {
            _cost.text = data.GetGlimCost().ToString();
            if (data.GetGlimCost() > GameUtil.CurrencyManager.currency)
            {
                _cost.color = _notEnoughGlimColor;
            }
        }
        else
        {
            _cost.text = "FREE";
        }

        SetRequirements(data);
    }

    private void SetRequirements(BoatBuildingData data)
    {
        // Always removes child 0. Detaching drops childCount immediately, although Destroy is
        // deferred, so the loop ends.
        while (_requirementsContainer.childCount > 0)
        {
            Transform child = _requirementsContainer.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        foreach (ItemStack itemStack in data.GetItemRequirements())
        {
            var instance = Instantiate(_itemRequirementTemplate, _requirementsContainer);
            instance.SetDisplay(itemStack.Item, GameUtil.MainInventory.GetItemCount(itemStack.Item), itemStack.Quantity);
        }
    }
}
