/*
 * Waits each frame until the cow manager has a cow, registers that cow's AnimalStateManager with
 * the upgrader unless it is already listed, and applies the upgrade. Disabling stops any pending
 * wait, removes the upgrade and empties the upgrader's list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeCowOnEnable : MonoBehaviour
{
    public CowManager _cowManager;
    public AnimalUpgrader _upgrader;

    Coroutine _upgradeCow;

    void OnEnable()
    {
        // Stops an earlier wait so re-enabling never leaves two coroutines upgrading.
        if (_upgradeCow != null)
        {
            StopCoroutine(_upgradeCow);
        }
        _upgradeCow = StartCoroutine(UpgradeCow());
    }

    IEnumerator UpgradeCow()
    {
        while (this._cowManager.Cow ==  null)
        {
            yield return null;
        }

        AnimalStateManager state = this._cowManager.Cow.GetComponent<AnimalStateManager>();
        if (state != null && !this._upgrader._animalsToUpgrade.Contains(state))
        {
            this._upgrader.AddAnimal(state);
        }
        this._upgrader.UpgradeAnimal();
        // Cleared so OnDisable knows no wait is pending.
        _upgradeCow = null;
    }
    
    void OnDisable()
    {
        if (_upgradeCow != null)
        {
            StopCoroutine(_upgradeCow);
            _upgradeCow = null;
        }
        this._upgrader.RemoveUpgrade();
        this._upgrader._animalsToUpgrade.Clear();
    }
}
