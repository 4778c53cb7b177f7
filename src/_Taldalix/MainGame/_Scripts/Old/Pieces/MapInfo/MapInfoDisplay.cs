/*
 * Shows the map's info panel for a map location, given an INavMapInfoTrigger, a world anchor and
 * the map zoom. UpdateDisplay picks the panel's side and pivot from where the anchor falls in the
 * map camera's viewport. It then fills name, region and thumbnail from the trigger's map info. For
 * locations with at least KNOWN visibility, it hands the trigger's saved map info links to the
 * shop and resource sub-displays and shows or hides each one. The trigger last shown is remembered
 * so OnDisable can clear its selection, and Deactivate blocks further updates for half a second.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapInfoDisplay : MonoBehaviour
{
    public TMP_Text _name;
    public TMP_Text _region;
    public Image _thumbnail;

    public MapResourcesDisplay _resourcesDisplay;
    public MapShopSpecialitiesDisplay _shopSpecialitiesDisplay;
    public HorizontalLayoutGroup _shopAndResources;

    public Sprite _unknownThumbnail;
    public string _unknownName;

    /// <summary>
    /// Anchored x given to the shop-and-resources row: the left value when the panel opens to the
    /// right of its anchor, the right value when it opens to the left.
    /// </summary>
    public float _leftShopResourcePosition;
    public float _rightShopResourcePosition;

    public TransformToUISpace _transformToUISpace;

    private RectTransform _rectTransform;

    /// <summary>
    /// Trigger last passed to UpdateDisplay; OnDisable uses it to turn that trigger's selection
    /// highlight off.
    /// </summary>
    private INavMapInfoTrigger _selectNavMapInfoTrigger;
    /// <summary>
    /// False for half a second after Deactivate; during that time UpdateDisplay returns at once.
    /// </summary>
    private bool _isActive = true;

    void OnDisable()
    {
        // Clearing the reference afterwards keeps a second disable from toggling the same trigger
        // again.
        if (_selectNavMapInfoTrigger != null)
        {
            _selectNavMapInfoTrigger.ToggleSelectedGameObject(false);
            _selectNavMapInfoTrigger = null;
        }
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        _isActive = false;
        // Reactivate is called by name after 0.5 s, so renaming that method would stop the
        // re-enable without any compile error.
        Invoke("Reactivate", 0.5f);
    }

    private void Reactivate()
    {
        _isActive = true;
    }

    public void UpdateDisplay(INavMapInfoTrigger navMapInfoTrigger, Transform displayCenter, float zoomFactor)
    {
        if (!_isActive)
        {
            return;
        }

        // Viewport coordinates run from 0 to 1 across the map camera, so x tells which half of the
        // screen the anchor is in.
        Vector2 viewport = GameUtil.MapCamera.ScreenCamera.WorldToViewportPoint(displayCenter.position);

        _selectNavMapInfoTrigger = navMapInfoTrigger;
        gameObject.SetActive(true);

        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        bool displayOnRight = false;

        // A pivot x of 1.1 puts the panel's right edge just left of the anchor. When the anchor is
        // in the left half (for example viewport x 0.3), the pivot becomes -0.1 and the panel
        // opens to the right.
        float pivotPositionX = 1.1f;
        if (viewport.x <= 0.5f)
        {
            pivotPositionX = -0.1f;
            displayOnRight = true;
        }

        float pivotPositionY = 0f;

        // Near the top of the map the pivot moves to the panel's top edge, so the panel hangs
        // below the anchor. For example, an anchor at y 115 with zoom 0.3 meets the second test,
        // while y 115 with zoom 0.5 meets neither and keeps pivot y 0.
        if ((displayCenter.position.y > 118f && zoomFactor < 0.9f) || (displayCenter.position.y > 110 && zoomFactor < 0.35f))
        {
            pivotPositionY = 1;
        }

        _rectTransform.pivot = new Vector2(pivotPositionX, pivotPositionY);

        // The trigger's selection highlight is turned on unless the game flag is set and the
        // trigger is a NavDestinationTrigger.
        if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP) || !(navMapInfoTrigger is NavDestinationTrigger))
        {
            navMapInfoTrigger.ToggleSelectedGameObject(true);
            
        }
        // TransformToUISpace follows this world transform; the UpdatePosition call at the end
        // places the panel.
        _transformToUISpace._worldSpacePosition = displayCenter;

        _region.text = navMapInfoTrigger.GetMapInfo()._regionNameLOC;

        StringBuilder sb = new StringBuilder();

        _name.text = navMapInfoTrigger.GetMapInfo()._nameLOC;

        if (_thumbnail != null)
        {
            // Undiscovered locations get the placeholder thumbnail. Discovered ones use the
            // platform-specific thumbnail when the platform matches and one is assigned, and the
            // regular thumbnail otherwise.
            if (navMapInfoTrigger.HasVisibility(NavVisibility.DISCOVERED))
            {
                if(PlatformManager.Instance.pcPlatform == "VELRETRO" && navMapInfoTrigger.GetMapInfo()._velretroThumbnail != null)
                {
                    _thumbnail.sprite = navMapInfoTrigger.GetMapInfo()._velretroThumbnail;
                }
                else
                {
                    _thumbnail.sprite = navMapInfoTrigger.GetMapInfo()._thumbnail;
                }
            }
            else
            {
                _thumbnail.sprite = _unknownThumbnail;
            }
        }

        foreach (MapInfo.ConditionalKnowledge conditionalKnowledge in navMapInfoTrigger.GetMapInfo().conditionalKnowledges)
        {
            if (conditionalKnowledge._knowledge.Status == KnowledgeStatus.DISCOVERED && navMapInfoTrigger.HasVisibility(conditionalKnowledge._minimumRequirement))
            {
                sb.AppendLine(GameUtil.CylevoTextParser.Parse(conditionalKnowledge._knowledge._textLOC));
            }
        }

        // Shop and resource details need KNOWN visibility; otherwise both sub-displays are hidden.
        if (navMapInfoTrigger.HasVisibility(NavVisibility.KNOWN))
        {
            var mapInfoLinksEnumerator = navMapInfoTrigger.GetMapInfoLinks();

            // Counting drains this enumerator, so the later calls fetch a fresh one from
            // GetMapInfoLinks.
            int count = 0;
            if (mapInfoLinksEnumerator != null)
            {
                while (mapInfoLinksEnumerator.MoveNext())
                {
                    count++;
                }
            }

            if (mapInfoLinksEnumerator != null && count > 0)
            {
                RectTransform availableItems = _shopAndResources.GetComponent<RectTransform>();

                // The row is aligned toward the side the panel opens on.
                if (displayOnRight)
                {
                    _shopAndResources.childAlignment = TextAnchor.UpperLeft;
                    availableItems.anchoredPosition = new Vector2(_leftShopResourcePosition, availableItems.anchoredPosition.y);
                }
                else
                {
                    _shopAndResources.childAlignment = TextAnchor.UpperRight;
                    availableItems.anchoredPosition = new Vector2(_rightShopResourcePosition, availableItems.anchoredPosition.y);
                }
                

                List<string> shopItems = GetDestinationShop(navMapInfoTrigger.GetMapInfoLinks());

                // The shop sub-display appears only when some link carries a non-empty shop item
                // list.
                if (shopItems != null && shopItems.Count > 0 && _shopSpecialitiesDisplay != null)
                {
                    _shopSpecialitiesDisplay.UpdateShopInfo(shopItems, displayOnRight);
                    _shopSpecialitiesDisplay.Show();
                }
                else if (_shopSpecialitiesDisplay != null)
                {
                    _shopSpecialitiesDisplay.Hide();
                }

                if (_resourcesDisplay != null)
                {
                    // UpdateResourcesInfo returns true when it built at least one resource entry.
                    if (_resourcesDisplay.UpdateResourcesInfo(navMapInfoTrigger, displayOnRight))
                    {
                        _resourcesDisplay.Show();
                    }
                    else
                    {
                        _resourcesDisplay.Hide();
                    }
                }
            }
            else
            {
                if (_shopSpecialitiesDisplay != null)
                {
                    _shopSpecialitiesDisplay.Hide();
                }
                if (_resourcesDisplay != null)
                {
                    _resourcesDisplay.Hide();
                }
            }            
        }
        else
        {
            if (_shopSpecialitiesDisplay != null)
            {
                _shopSpecialitiesDisplay.Hide();
            }
            if (_resourcesDisplay != null)
            {
                _resourcesDisplay.Hide();
            }
        }

        // Layout is rebuilt first so that repositioning uses the panel's new size after the text
        // and pieces changed.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        GetComponent<TransformToUISpace>().UpdatePosition();
    }

    /// <summary>
    /// Returns the first non-empty item list found among the links, or null when no link has one.
    /// Only RACCOON_SHOP links supply such a list. The enumerator is left just past the returned
    /// link.
    /// </summary>
    public List<string> GetDestinationShop(IEnumerator<SavedMapInfoLink> mapInfoEnumerator) {
        List<string> shopItems = new List<string>();

        while (mapInfoEnumerator.MoveNext())
        {
            shopItems = MapInfoLink.GetShopItems(mapInfoEnumerator.Current);
            if (shopItems != null && shopItems.Count > 0)
            {
                return shopItems;
            }
        }

        return null;
    }
}
