/*
 * One map entry row: a title, an icon, a row of growth indicators and a not-available mask.
 * SetResourceInfo rebuilds the indicators, one per progress value, and shows the mask when the
 * highest real value stays below full. SetNoQuantityInfo shows only the name and icon. Both
 * methods fire ObjectChanged afterwards.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MapResourceDisplayPiece : MonoBehaviour {
    public GameObject _resourceNotAvailableMask;
    public TextMeshProUGUI _resourceTitle;
    public Image _resourceImage;
    public MapResourceGrowthIndicatorPiece _resourceProgressPieceTemplate;
    public ActionDelegate<System.Action> ObjectChanged = new ActionDelegate<System.Action>();

    public Transform _growthIndicatorsHolder;

    public void SetResourceInfo(MapResourceInfo mapResourceInfo) {
        // Each child is detached before Destroy so that childCount drops at once. Destroy is
        // deferred to the end of the frame, so without the detach the loop would never finish.
        while (_growthIndicatorsHolder.childCount > 0) {
            Transform child = _growthIndicatorsHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        _resourceTitle.text = mapResourceInfo.resourceDisplay.displayName;
        _resourceImage.sprite = mapResourceInfo.resourceDisplay.sprite;

        // Starts at the -1000 marker so that only real values can raise it. For example, 0.4 and
        // -1000 give 0.4 and the mask shows; -1000 alone leaves the mask hidden; 1 and 0.2 give 1
        // and hide it.
        float anyProgressFound = -1000;
        for (int i = 0; i < mapResourceInfo.progresses.Count; i++) {
            MapResourceGrowthIndicatorPiece piece = Instantiate(_resourceProgressPieceTemplate, _growthIndicatorsHolder);
            piece.SetDisplay(mapResourceInfo.progresses[i]);
            anyProgressFound = Mathf.Max(anyProgressFound, mapResourceInfo.progresses[i]);

        }
        //no progress (progress == -1000) and no detectable decay time == always slate
        if (anyProgressFound < 1 && anyProgressFound != -1000) {
            _resourceNotAvailableMask.SetActive(true);
        } else {
            _resourceNotAvailableMask.SetActive(false);
        }

        ObjectChanged?.Invoke();
    }

    public void SetNoQuantityInfo(string displayName, Sprite sprite) {
        _resourceNotAvailableMask.SetActive(false);

        while (_growthIndicatorsHolder.childCount > 0) {
            Transform child = _growthIndicatorsHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        _resourceTitle.text = displayName;
        _resourceImage.sprite = sprite;

        ObjectChanged?.Invoke();
    }
}
