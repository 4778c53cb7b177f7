/// <summary>
/// Category grid selector that plays the UI "Side_Select" sound on every selection change,
/// subscribed from Awake until it is destroyed.
/// </summary>
public class GridCategorySelectorPiece : GridObjectSelectorPiece<Category>
{
    private void Awake()
    {
        SelectedObjectChanged += OnSelectedObjectChanged;
    }

    private void OnDestroy()
    {
        SelectedObjectChanged -= OnSelectedObjectChanged;
    }

    private void OnSelectedObjectChanged()
    {
        AudioManager.PlaySound("UI", "Side_Select");
    }
}
