/*
 * A selectable piece that displays one blueprint: its sprite, name, glim cost and item
 * requirements. The display is rebuilt whenever the piece's object changes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static SelectablePiece;

public class BlueprintSelectablePiece: SelectableObjectPiece<BoatBuildingData>
{
    public Image _image;
    public TMP_Text _title;
    public TMP_Text _cost;
    public Color _notEnoughGlimColor;
    public RequirementDisplayComponent _itemRequirementTemplate;
    public Transform _requirementsContainer;

    private Color _baseColor;

    protected override void Init()
    {
        base.Init();
        // Captured once so each object change can restore the normal cost color before it tints
        // for a shortfall.
        _baseColor = _cost.color;
    }

    protected override void OnObjectChanged(BoatBuildingData oldObject, BoatBuildingData newObject)
    {
        base.OnObjectChanged(oldObject, newObject);

        // A null object clears the requirements, sprite and title but leaves the cost text and
        // color as they were.
        if (newObject == null)
        {
            ClearRequirements();
            _image.sprite = null;
            _title.text = "";
        }
        else
        {
            _image.sprite = newObject._blueprintSprite;
            _title.text = newObject._componentNameLOC;
            _cost.color = _baseColor;

            // A cost above zero shows the number and is tinted when it exceeds current glims, for
            // example a cost of 120 against 100 glims. Zero or less shows FREE.
            if (newObject.GetGlimCost() > 0)
            {
                _cost.text = newObject.GetGlimCost().ToString();
                if (newObject.GetGlimCost() > GameUtil.CurrencyManager.currency)
                {
                    _cost.color = _notEnoughGlimColor;
                }
            }
            else
            {
                _cost.text = "FREE";
            }

            SetRequirements(newObject);
        }
    }


    private void SetRequirements(BoatBuildingData data)
    {
        // Always removes child 0. Detaching lowers childCount at once, whereas Destroy is
        // deferred, so the loop ends when the container is empty.
        while (_requirementsContainer.childCount > 0)
        {
            Transform child = _requirementsContainer.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        foreach (ItemStack itemStack in data.GetItemRequirements())
        {
            var instance = Instantiate(_itemRequirementTemplate, _requirementsContainer);
            // Each entry shows the owned count against the required quantity.
            instance.SetDisplay(itemStack.Item, GameUtil.MainInventory.GetItemCount(itemStack.Item), itemStack.Quantity);
        }
    }

    private void ClearRequirements()
    {
        while (_requirementsContainer.childCount > 0)
        {
            Transform child = _requirementsContainer.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }
}
