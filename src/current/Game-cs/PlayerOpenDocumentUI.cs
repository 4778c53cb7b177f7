/// <summary>
/// A panel that shows a document item's text. SetDocument fills the title and body and marks the
/// document as opened, and the back input closes the panel while it has focus. ShouldOpen tells
/// callers whether a document can be shown here, based on its open effects.
/// </summary>
public class PlayerOpenDocumentUI : UIFocusPiece
{
    [System.Serializable]
    public class Controls
    {
        public ConfigurableInput back;

        public string closePrompt;
    }

    [System.Serializable]
    public class Components
    {
        public SelectorPiece itemStackSelector;

        public TMPro.TextMeshProUGUI windowTitle;

        public TMPro.TextMeshProUGUI documentDescription;

        public ItemDescriptionPiece itemDescriptionPiece;
    }

    public PlayerOpenDocumentUI.Controls _controls;

    public PlayerOpenDocumentUI.Components _components;

    private void Awake()
    {
        // The panel is initialized before it is hidden, so it starts hidden and unfocused.
        this.EnsureInitialized();
        this.Hide();
        this.UnFocus();
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        this.UnFocus();
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        InputPromptControllerPiece.InputPromptSetting item = new InputPromptControllerPiece.InputPromptSetting
        {
            visible = true,
            promptText = this._controls.closePrompt
        };
    }

    public void SetDocument(DocumentData document)
    {
        // The body text always goes through the shared text parser. The title comes either from
        // the opened-title text, which also updates the description piece, or from the display
        // name.
        this._components.documentDescription.text = GameUtil.CylevoTextParser.Parse(document._locDocumentText);
        if (document._changeTextsWhenOpened)
        {
            this._components.windowTitle.text = document._locDocumentOpenedTitle;
            this._components.itemDescriptionPiece.SetDocumentTexts(document);
        }
        else
        {
            this._components.windowTitle.text = document.displayName;
        }
        // HasBeenOpened is checked before ChangeOpenStatusOfDocument marks the document, so the
        // bottle sound plays only the first time it is opened.
        if (document._isBottle && !GameUtil.DocumentManager.HasBeenOpened(document))
        {
            AudioManager.PlaySound("UI", "Bottle");
        }
        GameUtil.DocumentManager.ChangeOpenStatusOfDocument(document, true);
    }

    public bool ShouldOpen(DocumentData document)
    {
        // Returns true when there are no open effects or none of them has deleteItemWhenOpened
        // set; a single deleting effect makes it false.
        if (document._effectsWhenDocumentOpened.Count <= 0 || document._effectsWhenDocumentOpened.Count > 0 && document._effectsWhenDocumentOpened.FindAll((DocumentOpenedEffect p) => p.deleteItemWhenOpened).Count == 0)
        {
            return true;
        }
        return false;
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        // Back hides the panel, and OnHidden then drops focus.
        if (this._controls.back.GetInputPositive(this.activeController, true))
        {
            this.Hide();
        }
    }
}
