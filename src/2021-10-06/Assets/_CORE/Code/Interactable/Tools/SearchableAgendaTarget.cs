/*
 * Holds an agenda target together with a search type and a spirit. The two predicates report when
 * the type or the spirit is irrelevant, and the class converts implicitly to AgendaTarget.
 */
using System;
using UnityEngine;

[Serializable]
public class SearchableAgendaTarget : PropertyAttribute {

	public AgendaTarget target;
	public AgendaTargetSearchType type;
	public SpiritType spirit;
	
	bool HideTypeIf () {
		return target == AgendaTarget.SELF; 
	}

	bool HideSpiritIf () {
		return HideTypeIf() || type != AgendaTargetSearchType.CLOSEST_TO_SPIRIT; 
	}

	public static implicit operator AgendaTarget(SearchableAgendaTarget searchable){
		return searchable.target;
	}

}
