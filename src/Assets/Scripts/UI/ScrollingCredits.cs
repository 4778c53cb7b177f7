/*
 * Builds a scrolling credits roll from credit sections and ends it by timeout or button press.
 * Start creates a title object and a names TextMeshPro object for each section under each
 * segment's holder. OnEnable resets the timers, starts the music, and blocks default input and
 * navigation. Update moves _scrollingObject upward and tracks how far it has moved. EndCredits
 * runs once per enable: it restores input and selection, then either plays a fade-out in the menu
 * scene or loads the menu scene. PopulateCredits refills the first segment's sections from rows of
 * strings.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// One credits block: a title plus either plain names or, when localizeNames is set, localized
/// names. The two newline counts pad the generated text.
/// </summary>
[System.Serializable]
public class CreditSection
{
    public LocalizedString sectionName;
    [Tooltip("Used to separate sections")]
    public int nbNewLinesAtEnd = 1;
    public int nbNewLinesSectionSpacing = 0;

    public List<string> names;
    public List<LocalizedString> localizedNames;
    [HideInInspector]
    public bool localizeNames = false;

    [HideInInspector]
    public TextMeshProUGUI sectionNameText;
    [HideInInspector]
    public TextMeshProUGUI namesText;

    /// <summary>
    /// Moves every plain name into localizedNames, replacing what was there, then empties names and
    /// switches the section to localized mode.
    /// </summary>
    void LocalizeNames()
    {
        localizedNames.Clear();
        foreach (string name in names)
        {
            localizedNames.Add(new LocalizedString(name));
        }
        names.Clear();
        localizeNames = true;
    }
}

public class ScrollingCredits : MonoBehaviour
{
    public SceneField _menuScene;
    public bool _isInGame;

    public RectTransform _scrollingObject;
    public List<CreditSegment> _segments = new List<CreditSegment>();

    public float _scrollSpeed = 10;
    public float _timeBeforeInputCancel = 3.0f;
    public float _timeBeforeAutoCancel = 5.0f;

    public ManagedMusic _music;

    public GameObject _fadeOutSequence;

    public EventSystem _eventSystem;

    [Header("Formatting")]
    public TMP_FontAsset sectionFont;
    public Color sectionFontColor;
    public float sectionFontSize;
    public float largeFontSize;
    public FontStyles sectionFontStyle;
    public TextAlignmentOptions sectionAlignment;

    public TMP_FontAsset nameFont;
    public Color nameFontColor;
    public float nameFontSize;
    public FontStyles nameFontStyle;
    public TextAlignmentOptions nameAlignment;

	public List<GameObject> enableWhenComplete;
    public float preferredWidth = 0.0f;

    void Start()
    {
        foreach (CreditSegment creditSegment in _segments)
        {
            List<CreditSection> credits = creditSegment._credits;

            // A segment that references an asset shows that asset's sections instead of its own
            // list.
            if (creditSegment._useAssetInstead != null)
            {
                credits = creditSegment._useAssetInstead._credits;
            }

            foreach (CreditSection creditSection in credits)
            {
                GameObject sectionTitle = new GameObject();
                sectionTitle.name = creditSection.sectionName + "_title";
                sectionTitle.transform.SetParent(creditSegment._creditHolder.transform, false);
                bool createdTitle = false;

                // A leading * marks a main title: the * is stripped from the stored value and the
                // title uses largeFontSize.
                if (creditSection.sectionName.Value.StartsWith("*"))
                {
                    createdTitle = true;
                    creditSection.sectionName.Value = creditSection.sectionName.Value.Substring(1);
                }

                TextMeshProUGUI textMeshSection = sectionTitle.AddComponent<TextMeshProUGUI>();
                textMeshSection.enableWordWrapping = true;
                textMeshSection.font = sectionFont;
                textMeshSection.color = sectionFontColor;
                textMeshSection.fontSize = createdTitle ? largeFontSize : sectionFontSize;
                textMeshSection.fontStyle = sectionFontStyle;
                textMeshSection.text = creditSection.sectionName;
                textMeshSection.alignment = sectionAlignment;
                textMeshSection.overflowMode = TextOverflowModes.Overflow;

                // Spacing newlines are added after the title text, so they fall between the title
                // and the names.
                for (int i = 0; i < creditSection.nbNewLinesSectionSpacing; i++)
                {
                    textMeshSection.text += "\n";
                }

                GameObject namesText = new GameObject();
                namesText.name = creditSection.sectionName + "_name";
                namesText.transform.SetParent(creditSegment._creditHolder.transform, false);

                TextMeshProUGUI textMesh = namesText.AddComponent<TextMeshProUGUI>();
                textMesh.enableWordWrapping = true;
                textMesh.font = nameFont;
                textMesh.color = nameFontColor;
                textMesh.fontSize = nameFontSize;
                textMesh.fontStyle = nameFontStyle;
                textMesh.alignment = nameAlignment;
                textMesh.overflowMode = TextOverflowModes.Overflow;

                // Each name is followed by a newline. With names A and B and nbNewLinesAtEnd of 1,
                // the text becomes A, newline, B, newline, then one extra newline.
                if (creditSection.localizeNames)
                {
                    foreach (LocalizedString name in creditSection.localizedNames)
                    {
                        string language_name = name;
                        textMesh.text = textMesh.text + language_name + "\n";
                    }
                }
                else
                {
                    foreach (string name in creditSection.names)
                    {
                        textMesh.text = textMesh.text + name + "\n";
                    }
                }

                for (int i = 0; i < creditSection.nbNewLinesAtEnd; i++)
                {
                    textMesh.text += "\n";
                }

                // Update reaches these references for every listed section on every frame.
                creditSection.sectionNameText = textMeshSection;
                creditSection.namesText = textMesh;

                _initialBounds = _scrollingObject.rect;
            }
        }
    }

    private float _activeTimer = 0;
    private float _autoEndTimer = 0;
    private float _progression = 0;

    private GameObject _lastSelectedObject;

    void OnEnable()
    {
        _isFinished = false;
        _activeTimer = 0;
        _autoEndTimer = 0;
        _progression = 0;
        if (_music != null)
        {
            _music.gameObject.SetActive(true);
        }
		// Default input stays disabled and navigation stays off until EndCredits turns them back
		// on.
		GameUtil.Input.DisableAllPlayersInput(CategoryType.DEFAULT);
        _eventSystem.sendNavigationEvents = false;
        // The current selection is remembered so EndCredits can restore it.
        _lastSelectedObject = _eventSystem.currentSelectedGameObject;
        // This is removed again in OnDisable; a level change while the credits roll deactivates
        // them through OnLevelLoad.
        LevelTransitioner.GetInstance().LeavingLevel += OnLevelLoad;
    }

    private Rect _initialBounds;
    private bool _isPositioned = false;
    private bool _isFinished = false;

    void Update()
    {
        // Positioning happens once per enable; OnDisable clears the flag.
        if (!_isPositioned)
        {
            UpdateInitialPosition();
        }

        // For example, a _scrollSpeed of 10 at 0.02 s per frame moves the roll 0.2 units.
        Vector3 new_position = _scrollingObject.transform.localPosition + Vector3.up * _scrollSpeed * Time.deltaTime;

        // The height is capped at sizeDelta.y minus 540, so the roll stops there.
        new_position.y = Mathf.Min(new_position.y, _scrollingObject.sizeDelta.y - 540);

        foreach (CreditSegment creditSegment in _segments)
        {
            foreach (CreditSection creditSection in (creditSegment._useAssetInstead != null ? creditSegment._useAssetInstead._credits : creditSegment._credits))
            {
                // Alignments are reapplied every frame, so inspector changes show while the
                // credits run.
                creditSection.sectionNameText.alignment = sectionAlignment;
                creditSection.namesText.alignment = nameAlignment;
            }
        }

        // Only the distance actually moved is added, after the cap, so progression stops growing
        // once the cap is reached.
        _progression += new_position.y - _scrollingObject.transform.localPosition.y;

        _scrollingObject.transform.localPosition = new_position;

        // Once progression reaches the same limit, _autoEndTimer runs. Because the timer is
        // checked before it is incremented, the credits end on the first frame where it already
        // exceeds _timeBeforeAutoCancel.
        if (_progression >= (_scrollingObject.sizeDelta.y - 540))
        {
            if (_autoEndTimer > _timeBeforeAutoCancel)
            {
                EndCredits();
            }
            _autoEndTimer += Time.deltaTime;
        }

        // A button press ends the credits only after _activeTimer passes _timeBeforeInputCancel.
        if (GameUtil.MainPlayerAnyButtonPressed() && _activeTimer > _timeBeforeInputCancel)
        {
            EndCredits();
        }

        LevelSettings current_level = LevelTransitioner.GetInstance().CurrentLevel;
        string menu_scene = _menuScene.Name;

        // Outside the menu scene with _isInGame set, _activeTimer stays at 0, so button presses
        // can't end the credits while _timeBeforeInputCancel is non-negative.
        if (current_level.IsLevel(menu_scene) || !_isInGame)
        {
            _activeTimer += Time.deltaTime;
        }
    }

    void OnDisable()
    {
        LevelTransitioner.GetInstance().LeavingLevel -= OnLevelLoad;
        // The flag is cleared so the next enable repositions the roll at its starting point.
        _isPositioned = false;
    }

    void OnLevelLoad()
    {
        // Leaving the level resumes the game and hides the credits, which runs OnDisable and
        // unsubscribes.
        PauseScreen.GetInstance().ResumeGame();
        this.gameObject.SetActive(false);
    }

    void UpdateInitialPosition()
    {
        Rect bounds = _scrollingObject.rect;
        // Places the pivot so the rect's top edge sits at local y 0 in the parent.
        _scrollingObject.transform.localPosition = new Vector3(0, -bounds.max.y, 0);
        _isPositioned = true;
    }

    public void EndCredits()
    {
        // _isFinished makes this run once per enable, even when the timeout and a button press
        // both trigger in the same frame.
        if (!_isFinished)
        {
            _isFinished = true;

            if (_music != null)
            {
                GameUtil.MusicManager.StopMusic(_music, _music._musicLayer);
            }
			GameUtil.Input.EnableAllPlayersInput(CategoryType.DEFAULT);
			foreach(GameObject go in enableWhenComplete)
				go.SetActive(true);
            _eventSystem.sendNavigationEvents = true;
            _eventSystem.SetSelectedGameObject(_lastSelectedObject);

            LevelSettings current_level = LevelTransitioner.GetInstance().CurrentLevel;
            string menu_scene = _menuScene.Name;

            // In the menu scene the fade-out object handles what follows; in any other scene the
            // menu scene is loaded fresh.
            if (current_level.IsLevel(menu_scene))
            {
                _fadeOutSequence.SetActive(true);
            }
            else
            {
                LevelTransitioner.GetInstance().CleanLoadLevel(_menuScene);
            }
        }
    }

    /// <summary>
    /// Each inner list is one row. Each cell has one trailing tab removed, and blank cells are
    /// skipped. The first cell of a row opens a new section named by it; if that cell is %newline,
    /// it instead adds an empty name line to the current section. Later cells are names in the
    /// current section. For example, rows [Art, A, B] and [%newline] give a section Art with names
    /// A, B and an empty line.
    /// </summary>
    public void PopulateCredits(List<List<string>> values)
    {
        // With no segments, nothing is changed.
        if (_segments.Count <= 0)
        {
            return;
        }

        List<CreditSection> sections = _segments[0]._credits;

        // Only the first segment's own list is replaced, and text objects are built from it only
        // in Start.
        sections.Clear();

        CreditSection currentCredit = null;

        foreach (List<string> sectionValues in values)
        {
            bool isFirst = true;

            foreach (string value in sectionValues)
            {
                string name = value;

                if (name.EndsWith("\t"))
                {
                    name = value.Substring(0, value.Length - 1);
                }

                if (name != "" && name != "\t")
                {
                    if (isFirst)
                    {
                        if (name != "%newline")
                        {
                            currentCredit = new CreditSection();
                            currentCredit.sectionName.ChangeKey(name);
                            currentCredit.names = new List<string>();
                            sections.Add(currentCredit);
                        }
                        else
                        {
                            if (currentCredit != null)
                            {
                                currentCredit.names.Add("");
                            }
                        }
                    }
                    else
                    {
                        // Names that come before any section has been opened are dropped.
                        if (currentCredit != null)
                        {
                            currentCredit.names.Add(name);
                        }
                    }
                }
                // This is cleared after the first cell even when that cell was blank, so a row
                // with an empty first cell adds its other cells as names to the previous section.
                isFirst = false;
            }
        }
    }
}
