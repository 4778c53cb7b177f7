/*
 * On init, rebuilds the decoration list from the current boat's upgrades. It keeps known ones,
 * marks default-known undiscovered ones as discovered and keeps them, and leaves out the rest.
 */
using UnityEngine;
using Rewired;
using UnityEngine.SceneManagement;


public class BoatAddOnsDisplay: BoatDecorationsDisplay
{
    protected override void Init()
    {
        base.Init();
        _currentDecorations.Clear();
        foreach (var deco in GameUtil.BoatManager.CurrentBoat._upgrades)
        {
            if (deco.data.Status != KnowledgeStatus.UNDISCOVERED)
            {
                _currentDecorations.Add(deco);
            }
            else
            {
                if (deco.data._knownByDefault)
                {
                    // Changes the shared data's status, not just this list.
                    deco.data.SetStatus(KnowledgeStatus.DISCOVERED);
                    _currentDecorations.Add(deco);
                }
            }
        }
    }
}
