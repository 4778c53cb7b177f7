/*
 * Reuses the decoration display for the boat's figure heads, where only one is shown on the boat
 * at a time. Init swaps the list for the figure heads using the same discovery filter. A figure
 * head that was already bought can be picked again for free, which makes it the one shown and
 * hides all the others. Previewing shows only the selected figure head instead of every visible
 * one.
 */
using UnityEngine;

public class BoatFigureHeadsDisplay : BoatDecorationsDisplay
{
    protected override void Init()
    {
        // base.Init fills the list from upgrades first and marks known-by-default upgrades as
        // DISCOVERED, so that side effect also happens here before the list is cleared.
        base.Init();

        _currentDecorations.Clear();

        foreach(BoatStructureDecoration decoration in  GameUtil.BoatManager.CurrentBoat._figureHeads)
        {
            if(decoration.data.Status != KnowledgeStatus.UNDISCOVERED)
            {
                _currentDecorations.Add(decoration);
            }
            else if(decoration.data._knownByDefault)
            {
                decoration.data.SetStatus(KnowledgeStatus.DISCOVERED);
                _currentDecorations.Add(decoration);
            }
        }
    }

    /// <summary>
    /// An already purchased figure head always returns true so it can be re-equipped. Otherwise,
    /// currency and item requirements are checked as in the base class.
    /// </summary>
    protected override bool CanBuildDecoration(BoatStructureDecoration decoration)
    {
        if(!decoration._hasBeenPurchased)
        {
            if(GameUtil.CurrencyManager.currency < decoration.data._glimCost)
            {
                return false;
            }
            else 
            {
                foreach(ItemStack itemStack in decoration.data.GetItemRequirements())
                {
                    if(!GameUtil.MainInventory.HasItemQuantity(itemStack.Item, itemStack.Quantity))
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    protected override void BuyDecoration(BoatStructureDecoration decoration)
    {
        if(!CanBuildDecoration(decoration))
        {
            AudioManager.PlaySound("UI", "Invalid_Action");
            return;
        }

        // Charges only on the first purchase; selecting a bought figure head again costs nothing.
        if(!decoration._hasBeenPurchased)
        {
            GameUtil.CurrencyManager.currency -= decoration.data._glimCost;
            foreach(ItemStack itemStack in decoration.data.GetItemRequirements())
            {
                GameUtil.MainInventory.RemoveItem(itemStack.Item, itemStack.Quantity);
            }
        }

        decoration._hasBeenPurchased = true;
        decoration._isCurrentlyVisible = true;
        decoration._hasBeenBoughtOnce = true;
        decoration._decoration.SetActive(true);
        
        // Walks the boat's full _figureHeads list, not just the listed ones, so even undiscovered
        // figure heads are hidden and marked not visible.
        foreach(BoatStructureDecoration otherDecorations in GameUtil.BoatManager.CurrentBoat._figureHeads)
        {
            if(otherDecorations != decoration)
            {
                otherDecorations._isCurrentlyVisible = false;
                otherDecorations._decoration.SetActive(false);
            }
        }
        
        PreviewDecoration(decoration);

        if(decoration.data._addFlag != GameFlagEnum.NONE)
        {
            GameFlagManager.GetInstance().AddFlag(decoration.data._addFlag);
        }
        
        AudioManager.PlaySound("UI", "Action");
    }

    /// <summary>
    /// Every figure head except the selected one is hidden, including the one on the boat, so only
    /// one appears while browsing. OnFocusLost in the base class brings back the one marked
    /// visible.
    /// </summary>
    protected override void PreviewDecoration(BoatStructureDecoration selectedDecoration)
    {
        foreach(BoatStructureDecoration b in _currentDecorations)
        {
            SpriteRenderer[] rs = b._decoration.GetComponentsInChildren<SpriteRenderer>();
            foreach(SpriteRenderer r in rs)
            {
                r.color = new Color(r.color.r, r.color.g, r.color.b, 1);
            }
            
            if(b._hiddenDecoration != null)
            {
                b._hiddenDecoration.SetActive(false);
            }

            if(b._isCurrentlyVisible && b == selectedDecoration)
            {
                b._decoration.SetActive(true);
            }
            else 
            {
                b._decoration.SetActive(false);
            }
        }

        StopAllCoroutines();

        // The reset loop has already deactivated every decoration that is not the selected visible
        // one, so a not-visible selection is known to be inactive here.
        if(!selectedDecoration._isCurrentlyVisible)
        {
            SpriteRenderer[] selectedRenderers;

            if(selectedDecoration.data._isHidden && !selectedDecoration._hasBeenBoughtOnce)
            {
                selectedDecoration._hiddenDecoration.SetActive(true);
                selectedRenderers = selectedDecoration._hiddenDecoration.GetComponentsInChildren<SpriteRenderer>();
            }
            else 
            {
                selectedDecoration._decoration.SetActive(true);
                selectedRenderers = selectedDecoration._decoration.GetComponentsInChildren<SpriteRenderer>();
            }
            if(gameObject.activeSelf)
            {
                foreach(SpriteRenderer renderer in selectedRenderers)
                {
                    StartCoroutine(Blink(renderer));
                }
            }
        }
    }
}
