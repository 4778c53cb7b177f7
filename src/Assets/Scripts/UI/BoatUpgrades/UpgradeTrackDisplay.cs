// The visual side of an upgrade track: replays its purchase sequence when an upgrade is bought and tells who listens.
using System;
using UnityEngine;

public class UpgradeTrackDisplay : MonoBehaviour
{
    public GameObject _purchaseSequence;

    public event Action Purchased;

    public void PurchaseCompleted()
    {
        if (_purchaseSequence != null)
        {
            _purchaseSequence.SetActive(false);
            _purchaseSequence.SetActive(true);
        }
        Purchased?.Invoke();
    }
}
