/// <summary>
/// Simple trade UI that shows and hides an extra value piece along with itself.
/// </summary>
public class BuySellPlayerTradeUI : SimplePlayerTradeUI
{
	public UIPiece _valueItemPiece;

	protected override void OnShown()
	{
		base.OnShown();
		_valueItemPiece.Show();
	}

	protected override void OnHidden()
	{
		base.OnHidden();
		_valueItemPiece.Hide();
	}
}
