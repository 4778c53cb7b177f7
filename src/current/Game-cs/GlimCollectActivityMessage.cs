// The activity log's glim message: sums the glim gained while it is shown; kept and reused once removed.
using TMPro;

public class GlimCollectActivityMessage : ActivityLogMessage
{
    public TMP_Text _quantityText;

    private int _lastQuantity;

    public int currentCount { get; private set; }

    public void SetDisplay(int quantity)
    {
        _lastQuantity = quantity;
        currentCount += quantity;
        Refresh();
    }

    public void ResetCount()
    {
        currentCount = _lastQuantity;
        Refresh();
    }

    protected override void OnRemoved()
    {
        gameObject.SetActive(false);
    }

    private void Refresh()
    {
        if (_quantityText != null)
        {
            _quantityText.text = currentCount.ToString("+0;-0");
        }
    }
}
