/*
 * Quest graph asset that ties quest nodes to a spirit and a category. It offers helpers to list
 * the quest nodes and to keep node names unique within the graph, and that uniqueness is enforced
 * both on request and before each serialization.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using XNode;


[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Quest/QuestGraph", order = 1000)]
public class QuestGraph : NodeGraph, ISerializationCallbackReceiver
{
	public SpiritType _spiritType;
	public Category _category;

	
	[Tooltip("Will be used when an intro/validation/skip_with_convo is active and there should be an entry in the quest log (sub quest or validation)")]
	public LocalizedString _talkToDescription = new LocalizedString("((-PH-)) Talk to this person");


	[SerializeField]
	public List<Node> _nodesToTrackForQuestCompletion = new List<Node>();
	


	private bool HasNodesInQuestCompletionList()
	{
		return _nodesToTrackForQuestCompletion.Count > 0;
	}



	public List<BaseQuest> GetBaseQuests()
	{
		List<BaseQuest> baseQuests = new List<BaseQuest>();

		foreach (Node node in nodes)
		{
			BaseQuest genericNode = node as BaseQuest;
			if (genericNode != null)
			{
				baseQuests.Add(genericNode);
			}
		}

		return baseQuests;
	}

	public string GetUniqueName(string desiredName, Node requestingNode)
	{
		string actualName = desiredName;

		HashSet<string> usedNames = new HashSet<string>();

		// The requesting node is skipped so it can keep its current name; with Talk and Talk_1
		// taken, a request for Talk returns Talk_2.
		foreach (Node node in nodes)
		{
			if (node != null && node != requestingNode)
			{
				usedNames.Add(node.name);
			}
		}

		int i = 1;
		while (usedNames.Contains(actualName))
		{
			actualName = desiredName + "_" + i;
			i++;
		}
        
		return actualName;
	}

	public void OnBeforeSerialize()
	{
		HashSet<string> usedNames = new HashSet<string>();

		foreach (Node node in nodes)
		{
			if (node == null)
			{
				continue;
			}

			string actualName = node.name;

			int i = 1;
			// Duplicates are resolved in list order, and the first node keeps its name: three
			// nodes named A become A, A_1 and A_2.
			while (usedNames.Contains(actualName))
			{
				actualName = node.name + "_" + i;
				i++;
			}

			if (node.name != actualName)
			{
				node.name = actualName;
			}
			
			usedNames.Add(actualName);
		}
	}

	/// <summary>
	/// Required by ISerializationCallbackReceiver; there is nothing to restore after loading.
	/// </summary>
	public void OnAfterDeserialize()
	{
	}
}
