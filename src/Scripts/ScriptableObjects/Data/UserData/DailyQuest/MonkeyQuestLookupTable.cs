/*
 * ScriptableObject lookup table of DailyQuest entries, loaded from the OnionMonkeyQuest folder
 * under the base data path and keyed by a long hash of each quest's name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/OnionMonkeyQuests/MonkeyQuestLookupTable", order = 2)]
public class MonkeyQuestLookupTable : DataLookupTable<DailyQuest>
{
	private static string ITEM_DATA_DIRECTORY = "OnionMonkeyQuest";

	protected override string GetDirectoryName()
	{
		return ITEM_DATA_DIRECTORY;
	}

	protected override string GetDirectoryPath()
	{
		return DATA_DIRECTORY_PATH + ITEM_DATA_DIRECTORY;
	}

	protected override long GetKey(DailyQuest dailyQuest)
	{
		return HashUtility.LongHash(dailyQuest.name);
	}
}
