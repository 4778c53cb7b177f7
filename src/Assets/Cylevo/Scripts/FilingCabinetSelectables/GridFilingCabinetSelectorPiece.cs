/// <summary>
/// Filing cabinet selector grid that plays the UI select sound when the selection changes, except
/// on the first selection or when the newly selected piece is neither pressed nor hovered.
/// </summary>
public class GridFilingCabinetSelectorPiece : GridObjectSelectorPiece<FilingCabinetDisplayInfo>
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
        if (!_firstSelect && selectedPiece != null)
        {
            if (selectedPiece.state == SelectablePiece.SelectionState.Pressed || selectedPiece.state == SelectablePiece.SelectionState.Hovered)
            {
                AudioManager.PlaySound("UI", "Select");
            }
        }
    }
}
