/*
 * Adds _flag for _spirit to the shared spirit state on every enable; Reset copies _spirit from a
 * parent SpiritManager.
 */
using UnityEngine;

public class AddStatusFlag : MonoBehaviour
{
  public SpiritType _spirit;
  public StatusFlag _flag;

  private void Reset()
  {
    SpiritManager componentInParent = this.GetComponentInParent<SpiritManager>();
    if (!componentInParent)
      return;
    this._spirit = componentInParent._type;
  }

  private void OnEnable()
  {
    SpiritsStateManager.GetInstance().AddFlag(this._spirit, this._flag);
  }
}
