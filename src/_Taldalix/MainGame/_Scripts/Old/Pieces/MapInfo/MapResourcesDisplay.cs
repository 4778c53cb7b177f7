/*
 * Builds the resource list of the map info panel. UpdateResourcesInfo reads a trigger's saved map
 * info links and folds them into MapResourceInfo entries through GetResourcesInfo. It then binds
 * the entries to pooled MapResourceDisplayPiece children. Its return value tells the caller
 * whether to show the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MapResourceInfo {
    public ResourceDisplayData resourceDisplay;
    public SavedMapInfoLink info;

    /// <summary>
    /// One value per saved link merged into this entry; each value becomes a growth indicator.
    /// </summary>
    public List<float> progresses;

    public MapResourceInfo(ResourceDisplayData resourceDisplay, SavedMapInfoLink info, List<float> progresses) {
        this.resourceDisplay = resourceDisplay;
        this.info = info;
        this.progresses = progresses;
    }
}

public class MapResourcesDisplay : UIFocusPiece
{
    public ResourceDisplayData _unknownResourceDisplay;
    public MapResourceDisplayPiece _mapResourceDisplayPieceTemplate;
    public Transform _resourceDisplayPiecesParent;
    /// <summary>
    /// When set, pieces show only the name and icon.
    /// </summary>
    public bool _neverShowQuantities;

    bool _displayOnRight;

    float _xPositionLeft;
    float _xPositionRight;

    RectTransform _rectTransform;

    /// <summary>
    /// Pool of deactivated pieces that the next spawn reuses.
    /// </summary>
    List<MapResourceDisplayPiece> _inactiveDisplayPieces = new List<MapResourceDisplayPiece>();

    public bool UpdateResourcesInfo(INavMapInfoTrigger navMapInfo, bool displayOnRight)
    {
        IEnumerator<SavedMapInfoLink> navMapInfoLinkEnumerator = navMapInfo.GetMapInfoLinks();
        List<MapResourceInfo> mapInfoData = GetResourcesInfo(navMapInfoLinkEnumerator);

        SpawnMapResourcePieces(mapInfoData);

        _displayOnRight = displayOnRight;

        return mapInfoData.Count > 0;
    }

    /// <summary>
    /// Starts hidden and unfocused; the caller shows it once UpdateResourcesInfo reports entries.
    /// </summary>
    void Awake()
    {
        EnsureInitialized();

        Hide();
        UnFocus();

        _rectTransform = GetComponent<RectTransform>();
        _xPositionLeft = _rectTransform.anchoredPosition.x;
        _xPositionRight = -_xPositionLeft;
    }

    public List<MapResourceInfo> GetResourcesInfo(IEnumerator<SavedMapInfoLink> mapInfoEnumerator)
    {
        List<MapResourceInfo> availableItems = new List<MapResourceInfo>();

        while (mapInfoEnumerator.MoveNext())
        {
            // Shop links are left out here and handled by the shop display.
            if (mapInfoEnumerator.Current.infoType == MapInfoType.RACCOON_SHOP) 
            {
                continue;
            }
            var itemInfo = MapInfoLink.GetInfoLinkData(mapInfoEnumerator.Current);
            List<float> progressess = new List<float>();

            // Each unknown link becomes its own entry with the placeholder resource and the -1000
            // marker, with no merging.
            if (itemInfo.isUnknown)
            {
                progressess.Add(-1000);
                availableItems.Add(new MapResourceInfo(_unknownResourceDisplay, mapInfoEnumerator.Current, progressess));
            }
            else if (itemInfo.resourceDisplay != null && itemInfo.resourceDisplay.displayName != null && itemInfo.resourceDisplay.sprite != null)
            {
                // Links lacking a display name or sprite were skipped above. The rest merge by
                // resource name: two mining links for the same ore at 0.2 and 1 become one entry
                // with two indicators.
                MapResourceInfo alreadyAdded = availableItems.Find(p => string.Equals(p.resourceDisplay.name, itemInfo.resourceDisplay.name));
                if (alreadyAdded != null) {
                    alreadyAdded.progresses.Add(itemInfo.progress);
                    
                }
                else {
                    progressess.Add(itemInfo.progress);

                    // New entries without growth data go to the front of the list, ahead of those
                    // with progress.
                    if (itemInfo.progress == -1000)
                    {
                        availableItems.Insert(0, new MapResourceInfo(itemInfo.resourceDisplay, mapInfoEnumerator.Current, progressess));
                    }
                    else
                    {
                        availableItems.Add(new MapResourceInfo(itemInfo.resourceDisplay, mapInfoEnumerator.Current, progressess));
                    }
                    
                }
            }
        }

        return availableItems;
    }

    public void SpawnMapResourcePieces(List<MapResourceInfo> resourceInfos)
    {
        _inactiveDisplayPieces.Clear();
        // Pieces from the last child down to index 1 are deactivated and pooled; the first child
        // is left as it is.
        for (int i = _resourceDisplayPiecesParent.childCount - 1; i > 0; i--)
        {
            MapResourceDisplayPiece displayPiece = _resourceDisplayPiecesParent.GetChild(i).GetComponent<MapResourceDisplayPiece>();
            displayPiece.gameObject.SetActive(false);
            _inactiveDisplayPieces.Add(displayPiece);
        }

        foreach (MapResourceInfo resourceInfo in resourceInfos)
        {
            MapResourceDisplayPiece resourceDisplayPiece = null;
            // Reuses pooled pieces from the end of the pool and instantiates more only when it
            // runs out. Pooled pieces that are not reused stay inactive.
            if (_inactiveDisplayPieces.Count > 0)
            {
                resourceDisplayPiece = _inactiveDisplayPieces[_inactiveDisplayPieces.Count - 1];
                _inactiveDisplayPieces.RemoveAt(_inactiveDisplayPieces.Count - 1);
            }
            else
            {
                resourceDisplayPiece = Instantiate(_mapResourceDisplayPieceTemplate, _resourceDisplayPiecesParent);
            }
            resourceDisplayPiece.gameObject.SetActive(true);

            if (_neverShowQuantities)
            {
                resourceDisplayPiece.SetNoQuantityInfo(resourceInfo.resourceDisplay.displayName, resourceInfo.resourceDisplay.sprite);
            }
            else
            {
                resourceDisplayPiece.SetResourceInfo(resourceInfo);
            }
            
        }
    }
}
