/*
 * Shows a "new" marker on a boat building entry while that building is available and not yet seen.
 * Selecting the entry marks the building as seen, and the seen-building event then refreshes the
 * marker. While visible, the piece re-reads the building whenever the display component's data
 * changes. Both subscriptions are removed on hide.
 */
using UnityEngine;

public class BuildModeNotificationPiece : UIPiece
{
    public BoatElementDisplayComponent _buildingDisplayComponent;
    public GameObject _graphic;

    private BoatComponentData _cachedData;
    private BoatBuildingData buildingData;

    protected override void OnShown()
    {
        GameUtil.SeenObjectsManager.NewBuildingSeen += BuildingSeenCallback;
        _buildingDisplayComponent._selected.AddListener(OnSelected);

        buildingData = _buildingDisplayComponent._data as BoatBuildingData;

        OnBuildingChanged();
    }

    protected override void UpdateVisible()
    {
        base.UpdateVisible();

        // Re-reads the building whenever the display's data differs from _cachedData.
        if (_buildingDisplayComponent._data != _cachedData)
        {
            buildingData = _buildingDisplayComponent._data as BoatBuildingData;
            OnBuildingChanged();
        }
    }

    protected override void OnHidden()
    {
        _graphic.SetActive(false);
        GameUtil.SeenObjectsManager.NewBuildingSeen -= BuildingSeenCallback;
        _buildingDisplayComponent._selected.RemoveListener(OnSelected);
    }

    private void OnSelected()
    {
        // Entries with no BoatBuildingData cannot be marked as seen.
        if (buildingData == null) { return; }

        // Only mark data af seen with a valid recipe
        if (buildingData.Status == BoatBuildingData.Availability.NotAvailable) { return; }

        // Mark as seen
        GameUtil.SeenObjectsManager.MarkBuildingAsSeen(buildingData);
    }

    private void OnBuildingChanged()
    {
        UpdateNotification();
    }

    private void UpdateNotification()
    {
        // All three conditions must hold: data is present, it has not been seen, and its status is
        // not NotAvailable.
        _graphic.SetActive(buildingData != null && !GameUtil.SeenObjectsManager.IsBuildingSeen(buildingData) && buildingData.Status != BoatBuildingData.Availability.NotAvailable);
    }

    private void BuildingSeenCallback(BoatBuildingData data)
    {
        if (buildingData == null) { return; }
        // Seen events for other buildings are ignored.
        if (data == buildingData)
        {
            UpdateNotification();
        }
    }
}
