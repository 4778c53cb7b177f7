/*
 * When a character interacts, shows and focuses the recipe selector and the input prompt on that
 * character's controller. It fills the selector with a copy of the recipe table, removes DLC1
 * recipes unless that flag is set, and sorts what remains by the first stage's output. Every
 * option is enabled, then each recipe that is not discovered is disabled. Ending the interaction
 * hides the selector and unfocuses both pieces. Awake must cache the cast selector before any
 * interaction starts.
 */
using System.Collections.Generic;

public class RecipeBookDisplay : InteractionResponse {
	public RecipeTable _recipeTable;

	[AssertType(typeof(ObjectSelectorPiece<RecipeKnowledge>))]
	public SelectorPiece _recipeSelector;

	public InputPromptControllerPiece _promptController;

	/// <summary>
	/// Typed view of _recipeSelector, set in Awake; it is null if the assigned piece is not an
	/// ObjectSelectorPiece&lt;RecipeKnowledge&gt;.
	/// </summary>
	private ObjectSelectorPiece<RecipeKnowledge> _castedSelector;

	private void Awake() {
		this._castedSelector = this._recipeSelector as ObjectSelectorPiece<RecipeKnowledge>;
	}

	protected override void OnInteractionEnd() {
		this._recipeSelector.Hide();
		this._promptController.UnFocus();
		this._recipeSelector.UnFocus();
	}

	protected override void OnInteractionStart() {
		this._promptController.Focus(base.interactingCharacter._controller);
		this._recipeSelector.Show();
		this._recipeSelector.Focus(base.interactingCharacter._controller);
		// Works on a copy, so removing and sorting leave the table's own collection unchanged.
		List<RecipeKnowledge> recipes = new List<RecipeKnowledge>(this._recipeTable._recipes);
		if (!GameFlagManager.GetInstance().HasFlag(GameFlag.UNLOCK_DLC1)) {
			recipes.RemoveAll((RecipeKnowledge a) => a._stages[0].output.properties.Contains(ItemProperty.DLC1));
		}
		recipes.Sort(delegate (RecipeKnowledge a, RecipeKnowledge b) {
			int sortingValueA = RecipeBookDisplay.GetSortingValue(a._stages[0].output);
			int sortingValueB = RecipeBookDisplay.GetSortingValue(b._stages[0].output);
			return sortingValueA.CompareTo(sortingValueB);
		});
		this._castedSelector.Set(recipes);
		this._castedSelector.EnableAll();
		// Loops over the unfiltered table, so undiscovered DLC1 recipes removed above are also
		// passed to DisableOption.
		foreach (RecipeKnowledge recipeKnowledge in this._recipeTable._recipes) {
			if (recipeKnowledge.Status != KnowledgeStatus.DISCOVERED) {
				this._castedSelector.DisableOption(recipeKnowledge);
			}
		}
	}

	/// <summary>
	/// Sort key is glimValue, plus 1000000 for items that are not edible or are disgusting. For
	/// example, an edible item worth 50 scores 50 and an inedible one worth 10 scores 1000010, so
	/// it sorts later.
	/// </summary>
	public static int GetSortingValue(ItemData item) {
		int sortingValue = item.glimValue;
		if (!item.properties.Contains(ItemProperty.EDIBLE) || item.properties.Contains(ItemProperty.DISGUSTING)) {
			sortingValue += 1000000;
		}
		return sortingValue;
	}
}
