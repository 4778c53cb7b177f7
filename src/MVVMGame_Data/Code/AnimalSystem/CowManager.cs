/*
 * Owns the single cow. It spawns a fresh cow prefab for a new save, or rebuilds one from saved
 * AnimalParams after the level transition. It registers the cow's AnimalStateManager with the
 * AnimalUpgrader and snapshots its hunger and flags when saving. While any build-mode game flag is
 * set, Update keeps the cow's controller, animator and physics switched off.
 */
using System.Collections;
using UnityEngine;


public class CowManager : SerializableObject
{

    public GameObject _cowPrefab;
    public AnimalUpgrader _animalUpgrader;
    public AnimalParams _cowParam;
    private GameObject _cow;
    private Character _cowCharacter;


    public GameObject Cow { get => _cow;  set => _cow = value; }

    public void Update()
    {
        // Checked every frame, so the cow reappears as soon as no build-mode flag remains.
        if(_cow != null && _cowCharacter != null)
        {
            if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_MOVE) ||
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_CONSTRUCT) ||
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_EDIT) ||
            GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BUILD_MODE_FURNISH))
            {
                ToggleCow(false);
            }
            else
            {
                ToggleCow(true);
            }
        }
    }

    public void ToggleCow(bool toggleOn)
    {
        // Only these parts are switched; the cow's root object stays active.
        _cowCharacter._controller.gameObject.SetActive(toggleOn);
        _cowCharacter._animator.gameObject.SetActive(toggleOn);
        _cowCharacter._physicsManager._bodyCollider.attachedRigidbody.simulated = toggleOn;
    }


    public IEnumerator LoadCow()
    {
        while (LevelTransitioner.GetInstance().isLoading)
        {
            yield return null;
        }
        _cow = Instantiate(_cowPrefab, transform);
        // The sub-id is restored before the manager loads. Saved hunger and flags are applied
        // after loading, and then the cow is placed at its spawn point and shown.
        _cow.GetComponent<SerializationID>().SetSubID(_cowParam.serializationId);
        RenderingLayerMaskUpdater.SetupFor(_cow, true);
        _cowCharacter =  _cow.GetComponent<Character>();


        AnimalStateManager _cowAnimalManager = _cow.GetComponent<AnimalStateManager>();
        // Registering lets AnimalUpgrader change this cow's hunger multiplier.
        _animalUpgrader.AddAnimal(_cowAnimalManager);
        _cowAnimalManager.CheckDependenciesThenLoad();
        _cowAnimalManager.SetAnimalStateValues(_cowAnimalManager._animalID, AnimalType.COW, _cowParam.hunger, _cowParam.statusFlags, _cowParam.cooldownSave);
        _cow.GetComponentInChildren<UseSpawnPoint>().TeleportToSpawnPoint();
        _cow.SetActive(true);

    }


    void SpawnCow()
    {
        _cow = Instantiate(_cowPrefab, transform);

        RenderingLayerMaskUpdater.SetupFor(_cow, true);

        AnimalStateManager manager = _cow.GetComponent<AnimalStateManager>();
        _animalUpgrader.AddAnimal(manager);
        _cowCharacter = _cow.GetComponent<Character>();
        // A new cow's params start from its current state with an empty cooldown.
        _cowParam = new AnimalParams(manager._animalID, manager._state.hunger, manager._state.GetStatusFlags(), new SaveCooldown(), _cow.GetComponent<SerializationID>().GetSubID());
        _cow.GetComponentInChildren<UseSpawnPoint>().TeleportToSpawnPoint();
        manager.CheckDependenciesThenLoad();
        // Starts hidden; the next Update turns it on unless a build mode is active.
        ToggleCow(false);
    }

    void SaveCow()
    {
        // Takes the first manager among the children; with none, the previous _cowParam is saved
        // unchanged. The cooldown is always saved empty.
        AnimalStateManager manager = this.GetComponentInChildren<AnimalStateManager>();
        if(manager != null)
        {
            _cowParam = new AnimalParams(manager._animalID, manager._state.hunger, manager._state.GetStatusFlags(), new SaveCooldown(), manager.GetComponent<SerializationID>().GetSubID());
        }
    }




    public override void Deserialize(byte[] data)
    {
        _cowParam = DataSerializer.Deserialize<AnimalParams>(data);
        StartCoroutine(LoadCow());
    }


    public override void NewSerializable()
    {
        SpawnCow();
    }

    public override byte[] Serialize()
    {
        SaveCow();
        return DataSerializer.Serialize(_cowParam);
    }



}
