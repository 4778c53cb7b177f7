/*
 * Shows the progress panel for one collection category. Whenever the piece is shown or the grid
 * selector changes category, UpdateRewardDisplay looks up the matching CollectionData and rewrites
 * the progress text, the milestone markers, the filled bar and the next-reward area. Awake caches
 * the bar's RectTransform, its starting width and the marker labels, so it has to run before any
 * update. OnShown and OnHidden add and remove the SelectedObjectChanged handler as a pair, so a
 * hidden piece does not redraw. Counts, the next reward and claim state all come from
 * GameUtil.CollectionsManager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CollectionsRewardPiece : UIPiece
{
    /// <summary>
    /// Its text is appended after the collection name in the progress line, giving "3/12 " + name +
    /// " " + this string.
    /// </summary>
    public LocalizedString _collectedString;
    public GridCategorySelectorPiece _selectorPiece;
    public TextMeshProUGUI _categoryText;
    public TextMeshProUGUI _progressText;
    /// <summary>
    /// Milestone markers placed along the bar. Each has a child text that shows the item count for
    /// that milestone, and Awake finds that text.
    /// </summary>
    public RectTransform _quarterValue;
    public RectTransform _halfValue;
    public RectTransform _threeQuarterValue;
    public Image _progressBar;
    public Image _icon;
    public TextMeshProUGUI _RewardNameText;
    public TextMeshProUGUI _quantityText;
    public GameObject _collectPrompt;
    public GameObject _nextReward;
    public GameObject _nextRewardContents;
    public GameObject _collectionFinished;

    private RectTransform _rectProgressBar;

    private TextMeshProUGUI _quarterValueText;
    private TextMeshProUGUI _halfValueText;
    private TextMeshProUGUI _threeQuarterValueText;

    //This can be used as the limit of the progress bar value, when X value is 0, basically
    private float _maxProgressValue = 870.0f;
    /// <summary>
    /// Width of the bar as laid out in the scene, read once in Awake. Progress widths are computed
    /// as fractions of it.
    /// </summary>
    private float _fullSizeProgress;
    void Awake()
    {
        _rectProgressBar = _progressBar.gameObject.GetComponent<RectTransform>();
        // This has to be read before any SetSizeWithCurrentAnchors call changes the width;
        // otherwise later fractions would scale from an already resized bar.
        _fullSizeProgress = _rectProgressBar.sizeDelta.x;
        // GetComponentInChildren returns the first TextMeshProUGUI found under each marker, so a
        // marker with several texts uses that first one as its label.
        _quarterValueText = _quarterValue.GetComponentInChildren<TextMeshProUGUI>();
        _halfValueText = _halfValue.GetComponentInChildren<TextMeshProUGUI>();
        _threeQuarterValueText = _threeQuarterValue.GetComponentInChildren<TextMeshProUGUI>();
    }

    protected override void OnShown()
    {
        // The handler is subscribed before the first draw so that category changes redraw while
        // the piece is shown. OnHidden removes the same handler, so it is not added twice on the
        // next show.
        _selectorPiece.SelectedObjectChanged += OnSelectedCategoryChanged;
        UpdateRewardDisplay();
    }

    protected override void OnHidden()
    {
        _selectorPiece.SelectedObjectChanged -= OnSelectedCategoryChanged;
    }

    private void OnSelectedCategoryChanged()
    {
        UpdateRewardDisplay();
    }

    /// <summary>
    /// Does nothing when no category is selected. When no collection uses the selected category, it
    /// logs and returns, and the previous display stays as it was.
    /// </summary>
    public void UpdateRewardDisplay()
    {
        if (_selectorPiece.selectedObject != null)
        {
            // Collection Data to display.
            CollectionData collection = GameUtil.CollectionsManager._collections.Find(p => p._category == _selectorPiece.selectedObject);
            if (collection == null)
            {
                UnityEngine.Debug.LogError($"Could not find a collection that uses the category {_selectorPiece.selectedObject.name}");
                return;
            }
            _categoryText.text = collection._displayName;

            // If this list is null, the rest is skipped, so the texts, bar and reward area keep
            // their old values.
            List<ItemData> collectedItems = GameUtil.CollectionsManager.GetCollectedItemsInCategory(_selectorPiece.selectedObject);

            if (collectedItems != null)
            {
                // itemCount is the denominator for every marker and progress fraction below. If it
                // is 0, those float divisions give infinity or NaN.
                int itemCount = GameUtil.CollectionsManager.GetItemCountToCompleteCollection(_selectorPiece.selectedObject);
                string progressString = collectedItems.Count + "/" + itemCount + " ";
                string collectedString = collection._displayName + " " + _collectedString;

                _progressText.text = progressString + collectedString;
                // With three or more rewards, only the first three set markers. Each threshold is
                // rounded up to whole items and placed at that item fraction of _maxProgressValue.
                // Example: 0.25 of 10 items gives CeilToInt(2.5) = 3, drawn at 3/10*870 = 261.
                if (collection != null && collection._rewards.Count >= 3)
                {
                    _halfValue.gameObject.SetActive(true);
                    _threeQuarterValue.gameObject.SetActive(true);
                    //SetText

                    int quarteAmount = (Mathf.CeilToInt(collection._rewards[0].completionPercentage * itemCount));
                    int halfAmount = (Mathf.CeilToInt(collection._rewards[1].completionPercentage * itemCount));
                    int threeQuarterAmount = (Mathf.CeilToInt(collection._rewards[2].completionPercentage * itemCount));

                    _quarterValueText.text = quarteAmount.ToString();
                    _halfValueText.text = halfAmount.ToString();
                    _threeQuarterValueText.text = threeQuarterAmount.ToString();

                    //Set Location
                    _quarterValue.anchoredPosition = new Vector2((float)quarteAmount / (float)itemCount * _maxProgressValue, _quarterValue.anchoredPosition.y);
                    _halfValue.anchoredPosition = new Vector2((float)halfAmount / (float)itemCount * _maxProgressValue, _halfValue.anchoredPosition.y);
                    _threeQuarterValue.anchoredPosition = new Vector2((float)threeQuarterAmount / (float)itemCount * _maxProgressValue, _threeQuarterValue.anchoredPosition.y);
                }
                else if (collection != null && collection._rewards.Count == 2)
                {
                    // With exactly two rewards, only the first marker is shown. Its label is the
                    // rounded-up count, but its position uses the raw percentage: 0.25 of 10 shows
                    // "3" at 0.25*870 = 217.5.
                    _halfValue.gameObject.SetActive(false);
                    _threeQuarterValue.gameObject.SetActive(false);
                    //SetText
                    int quarteAmount = (Mathf.CeilToInt(collection._rewards[0].completionPercentage * itemCount));

                    _quarterValueText.text = quarteAmount.ToString();

                    //Set Location
                    _quarterValue.anchoredPosition = new Vector2((collection._rewards[0].completionPercentage * _maxProgressValue), _quarterValue.anchoredPosition.y);
                }
                else
                {
                    // With fewer than two rewards, fixed 25/50/75% markers are used. Labels round
                    // up, so 10 items give 3, 5 and 8, while positions use the exact fractions of
                    // 870.
                    _halfValue.gameObject.SetActive(true);
                    _threeQuarterValue.gameObject.SetActive(true);

                    //SetText
                    _quarterValueText.text = Mathf.CeilToInt(0.25f * itemCount).ToString();
                    _halfValueText.text = Mathf.CeilToInt(0.5f * itemCount).ToString();
                    _threeQuarterValueText.text = Mathf.CeilToInt(0.75f * itemCount).ToString();

                    //Set Location
                    _quarterValue.anchoredPosition = new Vector2((0.25f * _maxProgressValue), _quarterValue.anchoredPosition.y);
                    _halfValue.anchoredPosition = new Vector2((0.5f * _maxProgressValue), _halfValue.anchoredPosition.y);
                    _threeQuarterValue.anchoredPosition = new Vector2((0.75f * _maxProgressValue), _threeQuarterValue.anchoredPosition.y);
                }



                // Fraction of the collection owned; 6 of 12 gives 0.5. The same value is passed to
                // CanGetReward below.
                float progress = (float)collectedItems.Count / (float)itemCount;

                // When nothing is collected, the bar object is hidden instead of being sized to
                // zero.
                if (progress > 0)
                {
                    float progressValue = 0;
                    // At or below half, the bar's left offset (the absolute anchoredPosition.x) is
                    // added to the width. Above half, the plain fraction of the full width is
                    // used. Example: full width 800 and offset 20 give 220 at progress 0.25 and
                    // 600 at progress 0.75.
                    if (progress > .5)
                    {
                        progressValue = progress * _fullSizeProgress;
                    }
                    else
                    {
                        progressValue = (progress * _fullSizeProgress) + Mathf.Abs(_rectProgressBar.anchoredPosition.x);
                    }

                    _rectProgressBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progressValue);
                    _rectProgressBar.gameObject.SetActive(true);
                }
                else
                {
                    _rectProgressBar.gameObject.SetActive(false);
                }





                CollectionReward nextReward = GameUtil.CollectionsManager.FindNextRewardForCategory(_selectorPiece.selectedObject);

                // When the reward has no Item, only an error is logged, so the name, quantity and
                // icon keep whatever the previous category set.
                if (nextReward.reward.Item != null)
                {
                    _RewardNameText.text = nextReward.reward.Item.displayName;
                    _quantityText.text = nextReward.reward.Quantity.ToString();
                    _icon.sprite = nextReward.reward.Item.sprite;
                }
                else
                {
                    Debug.LogError("Item reference missing " + _selectorPiece.selectedObject + " collection");
                }

                // These are re-enabled on every update because the finished branch below hides
                // them.
                _quantityText.gameObject.SetActive(true);
                _icon.gameObject.SetActive(true);

                // Three states. If the reward is claimable and not yet claimed, only the collect
                // prompt is shown and the method returns early. If it was already claimed, the
                // finished banner is shown with the icon and quantity hidden. Otherwise the
                // upcoming reward contents are shown.
                if (GameUtil.CollectionsManager.CanGetReward(progress, nextReward.completionPercentage) && !GameUtil.CollectionsManager.HasBeenRewarded(_selectorPiece.selectedObject, nextReward.completionPercentage))
                {
                    _collectPrompt.SetActive(true);
                    _nextReward.SetActive(false);
                    return;
                }
                else if (GameUtil.CollectionsManager.HasBeenRewarded(_selectorPiece.selectedObject, nextReward.completionPercentage))
                {
                    _nextRewardContents.SetActive(false);
                    _quantityText.gameObject.SetActive(false);
                    _icon.gameObject.SetActive(false);
                    _collectionFinished.SetActive(true);
                }
                else
                {
                    _nextRewardContents.SetActive(true);
                    _collectionFinished.SetActive(false);
                }
                // Shared tail for the last two states: the collect prompt is hidden and the reward
                // panel is shown.
                _collectPrompt.SetActive(false);
                _nextReward.SetActive(true);
            }
        }
    }
}
