/*
 * Applies an animal upgrade to a sheep inside a building. On enable it looks for the first NPC
 * with an AnimalStateManager among the managers the inside mask reports. If none is found, it
 * falls back to a physics overlap. NPC animals entering are added and upgraded, and NPC animals
 * leaving remove the upgrade and clear the list. The event hooks added in Awake are removed in
 * OnDestroy.
 */
using UnityEngine;

public class UpgradeSheepOnEnable : MonoBehaviour
{
    public IsInsideCollider _insideCollider;
    public AnimalUpgrader _upgrader;

    /// <summary>
    /// Fixed buffer; OverlapCollider fills at most 10 hits and returns how many it wrote.
    /// </summary>
    Collider2D[] _currentlyTouching = new Collider2D[10];
    private ContactFilter2D _filter;

    private void Awake()
    {
        this._insideCollider._seeInsideMask.OnEnterInside += this.OnAnimalEnterBuilding;
        this._insideCollider._seeInsideMask.OnExitInside += this.OnAnimalExitBuilding;
        this._filter.useLayerMask = true;
        this._filter.useTriggers = true;
        // Limits the overlap to colliders on layer 22, trigger colliders included.
        this._filter.layerMask = 1 << 22;
    }

    private void OnDestroy()
    {
        this._insideCollider._seeInsideMask.OnEnterInside -= this.OnAnimalEnterBuilding;
        this._insideCollider._seeInsideMask.OnExitInside -= this.OnAnimalExitBuilding;
    }

    private void OnAnimalEnterBuilding(BehaviourManager manager)
    {
        this.AddManagerToUpgradeList(manager);
        this._upgrader.UpgradeAnimal();
    }

    private void OnAnimalExitBuilding(BehaviourManager manager)
    {
        if (manager._character._characterType == CharacterType.NPC && manager._character.GetComponent<AnimalStateManager>())
        {
            this._upgrader.RemoveUpgrade();
            this._upgrader._animalsToUpgrade.Clear();
        }
    }

    void OnEnable()
    {
        this.FindAnimal();
        this._upgrader.UpgradeAnimal();
    }

    void FindAnimal()
    {
        foreach (var behaviourManager in this._insideCollider._seeInsideMask.InsideManagers)
        {
            // Stops at the first qualifying manager, so at most one animal comes from this list.
            if (this.AddManagerToUpgradeList(behaviourManager))
            {
                break;
            }
        }
        
        // The overlap fallback runs only when the inside list added nothing, and it adds the
        // parent AnimalStateManager of every hit.
        if (this._upgrader._animalsToUpgrade.Count == 0)
        {
            int count = Physics2D.OverlapCollider(this._insideCollider.GetComponent<Collider2D>(), this._filter, this._currentlyTouching);
            
            for (int i = 0; i < count ; i++)
            {
                AnimalStateManager state = this._currentlyTouching[i].GetComponentInParent<AnimalStateManager>();
                this._upgrader.AddAnimal(state);
            }
        }
    }
    
    void OnDisable()
    {
        // Rebuilds the upgrade list before RemoveUpgrade is called, then empties it.
        this.FindAnimal();
        this._upgrader.RemoveUpgrade();
        this._upgrader._animalsToUpgrade.Clear();
    }

    private bool AddManagerToUpgradeList(BehaviourManager manager)
    {
        // Only NPC characters that carry an AnimalStateManager qualify; the return value tells
        // FindAnimal whether one was added.
        if (manager._character._characterType == CharacterType.NPC && manager._character.GetComponent<AnimalStateManager>())
        {
            this._upgrader.AddAnimal(manager._character.GetComponent<AnimalStateManager>());
            return true;
        }

        return false;
    }
}
