/*
 * Per-item crusher settings: presses needed per unit and the output it yields.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Cylevo/Minigame/CrusherMinigameData")]
public class CrusherMinigameData : ScriptableObject
{
	public int requiredCrushes;
	public ItemCreator output;
}
