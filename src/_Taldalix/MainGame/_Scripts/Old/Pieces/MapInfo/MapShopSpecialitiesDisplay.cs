/*
 * Lists the items a shop location sells on the map info panel. UpdateShopInfo deactivates and
 * pools the existing piece children. For each item name it then takes a pooled piece or
 * instantiates the template, and shows the item's name and icon from the data manager without
 * quantities.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapShopSpecialitiesDisplay : UIFocusPiece
{
    public ResourceDisplayData _unknownItemDisplay;
    public MapResourceDisplayPiece _shopItemPieceTemplate;
    public Transform _shopIemDisplayPiecesParent;

    bool _displayOnRight;

    float _xPositionLeft;
    float _xPositionRight;

    RectTransform _rectTransform;

    List<MapResourceDisplayPiece> _inactiveDisplayPieces = new List<MapResourceDisplayPiece>();

    public void UpdateShopInfo(List<string> items, bool displayOnRight)
    {
        _inactiveDisplayPieces.Clear();
        // Walks children from the last down to index 1, leaving the first child untouched; pooled
        // pieces not reused stay hidden.
        for (int i = _shopIemDisplayPiecesParent.childCount - 1; i > 0; i--)
        {
            MapResourceDisplayPiece displayPiece = _shopIemDisplayPiecesParent.GetChild(i).GetComponent<MapResourceDisplayPiece>();
            displayPiece.gameObject.SetActive(false);
            _inactiveDisplayPieces.Add(displayPiece);
        }
        foreach (string itemname in items)
        {
            MapResourceDisplayPiece resourceDisplayPiece = null;
            if (_inactiveDisplayPieces.Count > 0)
            {
                resourceDisplayPiece = _inactiveDisplayPieces[_inactiveDisplayPieces.Count - 1];
                _inactiveDisplayPieces.RemoveAt(_inactiveDisplayPieces.Count - 1);
            }
            else
            {
                resourceDisplayPiece = Instantiate(_shopItemPieceTemplate, _shopIemDisplayPiecesParent);
            }
            resourceDisplayPiece.gameObject.SetActive(true);

            // The name is looked up in the data manager to get the piece's display name and
            // sprite.
            ItemData itemData = GameUtil.DataManager.GetItemData(itemname);
            resourceDisplayPiece.SetNoQuantityInfo(itemData.displayName, itemData.sprite);
        }
        _displayOnRight = displayOnRight;
    }

    /// <summary>
    /// Starts hidden and unfocused; MapInfoDisplay calls Show once a location has shop items.
    /// </summary>
    void Awake() {
        EnsureInitialized();

        Hide();
        UnFocus();

        _rectTransform = GetComponent<RectTransform>();
        _xPositionLeft = _rectTransform.anchoredPosition.x;
        _xPositionRight = -_xPositionLeft;
    }
}
