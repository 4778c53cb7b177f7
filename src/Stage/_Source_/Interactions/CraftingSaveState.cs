/*
 * Saves a sibling CraftingResponse's on state and active transformation with the game time of
 * saving. Loading reinstalls the transformation and reruns Initialize. It then advances the
 * transformation by the game time that passed since the save.
 */
using UnityEngine;

[RequireComponent(typeof(CraftingResponse))]
public class CraftingSaveState : SerializableObject
{
    public override void NewSerializable()
    {}

    public override byte[] Serialize()
    {
        CraftingResponse CR = GetComponent<CraftingResponse>();
        CraftingSaveStateData data = new CraftingSaveStateData();
        data.on = CR.isOn;
        data.activeTransformation = CR._activeTransformation;
        data.saveTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);

        return DataSerializer.Serialize(data);
    }

    public override void Deserialize(byte[] data)
    {
        var dataObj = DataSerializer.Deserialize<CraftingSaveStateData>(data);
        CraftingResponse CR = GetComponent<CraftingResponse>();

        // A null saved transformation leaves the component's current one in place.
        if (dataObj.activeTransformation != null)
        {
            CR._activeTransformation = dataObj.activeTransformation;
        }
        // Set before Initialize so the restored transformation is paused or resumed to match the
        // saved state.
        CR.isOn = dataObj.on;

		if (!CR._technical.inputInventory.isLoaded)
		{
			CR._technical.inputInventory.Loaded += OnInputInventoryLoaded;
		}

		if (!CR._technical.outputInventory.isLoaded)
		{
			CR._technical.outputInventory.Loaded += OnOutputInventoryLoaded;
		}

        CR.Initialize();

        if (CR._activeTransformation != null)
        {
            // Simulate runs after Initialize, so the transformation's handlers are attached when
            // it catches up.
            CR._activeTransformation.Simulate(GameUtil.GetCurrentTime(TimeMode.GAME_TIME) - dataObj.saveTime);
        }
    }

	/// <summary>
	/// Only detaches itself from the Loaded event.
	/// </summary>
	private void OnOutputInventoryLoaded()
	{
		GetComponent<CraftingResponse>()._technical.outputInventory.Loaded -= OnOutputInventoryLoaded;
	}

	private void OnInputInventoryLoaded()
	{
		GetComponent<CraftingResponse>()._technical.inputInventory.Loaded -= OnInputInventoryLoaded;
	}
}
