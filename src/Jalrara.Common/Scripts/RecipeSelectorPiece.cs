/*
 * Two-level recipe picker: a property selector lists cooking-property categories, and an inner
 * recipe selector shows the recipes in the chosen category. _categorizedObjects maps each category
 * entry to its recipes. The ANYTHING category takes every recipe, while other categories take only
 * discovered recipes that use that property. Set rebuilds the map and the category list, and any
 * change in the chosen category refills the recipe selector. Handlers are attached on show and
 * detached on hide, and Init must run first because it casts and initializes both inner selectors.
 */
using System.Collections.Generic;

public class RecipeSelectorPiece : ObjectSelectorPiece<RecipeKnowledge> {
	[AssertType(typeof(ObjectSelectorPiece<RecipeKnowledge>))]
	public SelectorPiece _recipeSelector;
	[AssertType(typeof(ObjectSelectorPiece<CookingPropertiesDataTable.CookingPropertyDataEntry>))]
	public SelectorPiece _cookingPropertiesSelector;
	private ObjectSelectorPiece<RecipeKnowledge> _castedRecipeSelector;
	private ObjectSelectorPiece<CookingPropertiesDataTable.CookingPropertyDataEntry> _castedPropertySelector;
	/// <summary>
	/// Rebuilt whole by Set, and changed one recipe at a time by Add, AddRange and Remove.
	/// </summary>
	private Dictionary<CookingPropertiesDataTable.CookingPropertyDataEntry, List<RecipeKnowledge>> _categorizedObjects = new Dictionary<CookingPropertiesDataTable.CookingPropertyDataEntry, List<RecipeKnowledge>>();

	public CookingPropertiesDataTable _cookingPropertyDataTable;

	/// <summary>
	/// A wrongly typed piece leaves its cast null; both inner selectors are initialized before this
	/// piece uses them.
	/// </summary>
	protected override void Init() {
		base.Init();
		this._castedRecipeSelector = _recipeSelector as ObjectSelectorPiece<RecipeKnowledge>;
		this._castedPropertySelector = _cookingPropertiesSelector as ObjectSelectorPiece<CookingPropertiesDataTable.CookingPropertyDataEntry>;
		this._castedRecipeSelector.EnsureInitialized();
		this._castedPropertySelector.EnsureInitialized();
	}

	/// <summary>
	/// Fills the recipe list for the current category, then mirrors the inner selection so callers
	/// reading selectedObject and selectedPiece see the inner choice.
	/// </summary>
	protected override void OnShown() {
		base.OnShown();
		this.SetObjectSelector();
		this._castedPropertySelector.SelectedObjectChanged += OnPropertySelectionChanged;
		this._castedRecipeSelector.SelectedObjectChanged += OnRecipeSelectionChanged;
		this._castedRecipeSelector.SelectedPieceChanged += OnPieceSelectionChanged;
		this.selectedObject = this._castedRecipeSelector.selectedObject;
		this.selectedPiece = this._castedRecipeSelector.selectedPiece;
	}

	/// <summary>
	/// Detaches the same three handlers added in OnShown, so repeated shows do not stack them.
	/// </summary>
	protected override void OnHidden() {
		base.OnHidden();
		this._castedPropertySelector.SelectedObjectChanged -= OnPropertySelectionChanged;
		this._castedRecipeSelector.SelectedObjectChanged -= OnRecipeSelectionChanged;
		this._castedRecipeSelector.SelectedPieceChanged -= OnPieceSelectionChanged;
		this.UnFocus();
	}

	protected override void OnFocused() {
		base.OnFocused();
		this._castedPropertySelector.Focus(activeController);
		this._castedRecipeSelector.Focus(activeController);
	}

	protected override void OnFocusLost() {
		base.OnFocusLost();
		this._castedPropertySelector.UnFocus();
		this._castedRecipeSelector.UnFocus();
	}

	private void OnRecipeSelectionChanged() {
		this.selectedObject = this._castedRecipeSelector.selectedObject;
	}

	private void OnPieceSelectionChanged() {
		this.selectedPiece = this._castedRecipeSelector.selectedPiece;
	}

	/// <summary>
	/// A new category choice refills the recipe list from the map.
	/// </summary>
	private void OnPropertySelectionChanged() {
		this.SetObjectSelector();
	}

	/// <summary>
	/// CategorizeObjects also pushes the new category keys into the property selector, so
	/// SetObjectSelector then reads whatever category is selected after that.
	/// </summary>
	public override void Set(IEnumerable<RecipeKnowledge> objects) {
		this._categorizedObjects = this.CategorizeObjects(objects);
		this.SetObjectSelector();
	}

	/// <summary>
	/// CategorizeObjects(null) returns an empty map without touching the property selector, and its
	/// result is discarded; both inner selectors are then cleared.
	/// </summary>
	public override void Clear() {
		this._categorizedObjects.Clear();
		this.CategorizeObjects(null);
		this._castedPropertySelector.Clear();
		this._castedRecipeSelector.Clear();
	}

	/// <summary>
	/// Checks the recipe against ANYTHING plus each property it uses, skipping any property with no
	/// table entry. A category is created and added to the property selector on its first recipe.
	/// The recipe joins the visible list only when its category is the one selected. For example,
	/// an undiscovered recipe using a property lands only in ANYTHING.
	/// </summary>
	public override void Add(RecipeKnowledge recipe) {
		List<CookingProperty> list = new List<CookingProperty>() { CookingProperty.ANYTHING };
		list.AddRange(recipe.GetPropertiesUsed());
		foreach (CookingProperty cookingProperty in list) {
			CookingPropertiesDataTable.CookingPropertyDataEntry cookingPropertyDataEntry = this._cookingPropertyDataTable.Find(cookingProperty);
			if (cookingPropertyDataEntry != null) {
				if (cookingProperty == CookingProperty.ANYTHING || recipe.Status.Equals(KnowledgeStatus.DISCOVERED)) {
					if (!this._categorizedObjects.ContainsKey(cookingPropertyDataEntry) || this._categorizedObjects[cookingPropertyDataEntry] == null) {
						this._categorizedObjects[cookingPropertyDataEntry] = new List<RecipeKnowledge>();
						this._castedPropertySelector.Add(cookingPropertyDataEntry);
					}
					this._categorizedObjects[cookingPropertyDataEntry].Add(recipe);
					// Reads selectedObject.property directly, so the property selector must
					// already have a selection.
					if (cookingProperty == this._castedPropertySelector.selectedObject.property) {
						this._castedRecipeSelector.Add(recipe);
					}
				}
			}
		}
	}

	/// <summary>
	/// Sorts recipes into categories the same way Add does, but collects those for the selected
	/// category and hands them to the recipe selector in one AddRange call.
	/// </summary>
	public override void AddRange(IEnumerable<RecipeKnowledge> recipes) {
		List<RecipeKnowledge> recipesToAdd = new List<RecipeKnowledge>();
		foreach (RecipeKnowledge recipe in recipes) {
			List<CookingProperty> list = new List<CookingProperty>() { CookingProperty.ANYTHING };
			list.AddRange(recipe.GetPropertiesUsed());
			foreach (CookingProperty cookingProperty in list) {
				CookingPropertiesDataTable.CookingPropertyDataEntry cookingPropertyDataEntry = this._cookingPropertyDataTable.Find(cookingProperty);
				if (cookingPropertyDataEntry != null) {
					if (cookingProperty == CookingProperty.ANYTHING || recipe.Status.Equals(KnowledgeStatus.DISCOVERED)) {
						if (!this._categorizedObjects.ContainsKey(cookingPropertyDataEntry) || this._categorizedObjects[cookingPropertyDataEntry] == null) {
							this._categorizedObjects[cookingPropertyDataEntry] = new List<RecipeKnowledge>();
							this._castedPropertySelector.Add(cookingPropertyDataEntry);
						}
						this._categorizedObjects[cookingPropertyDataEntry].Add(recipe);
						if (cookingProperty == this._castedPropertySelector.selectedObject.property) {
							recipesToAdd.Add(recipe);
						}
					}
				}
			}
		}
		this._castedRecipeSelector.AddRange(recipesToAdd);
	}

	/// <summary>
	/// Uses the recipe's current Status to choose which categories to leave, so it expects the
	/// status the recipe had when added. Each such category must exist in the map, since it is
	/// indexed without a check. A category left empty is dropped from both the map and the property
	/// selector.
	/// </summary>
	public override void Remove(RecipeKnowledge recipe) {
		List<CookingProperty> list = new List<CookingProperty>() { CookingProperty.ANYTHING };
		list.AddRange(recipe.GetPropertiesUsed());
		foreach (CookingProperty cookingProperty in list) {
			CookingPropertiesDataTable.CookingPropertyDataEntry cookingPropertyDataEntry = this._cookingPropertyDataTable.Find(cookingProperty);
			if (cookingPropertyDataEntry != null) {
				if (cookingProperty == CookingProperty.ANYTHING || recipe.Status.Equals(KnowledgeStatus.DISCOVERED)) {
					this._categorizedObjects[cookingPropertyDataEntry].Remove(recipe);
					if (this._castedPropertySelector.selectedObject.property == cookingProperty) {
						this._castedRecipeSelector.Remove(recipe);
					}
					if (this._categorizedObjects[cookingPropertyDataEntry].Count == 0) {
						this._categorizedObjects.Remove(cookingPropertyDataEntry);
						this._castedPropertySelector.Remove(cookingPropertyDataEntry);
					}
				}
			}
		}
	}

	/// <summary>
	/// A null input returns an empty map and leaves the property selector unchanged. Otherwise the
	/// ANYTHING list is always created, even for an empty sequence, and then the key set replaces
	/// the property selector's options. For example, A (discovered, uses SWEET) and B
	/// (undiscovered, uses SWEET) give ANYTHING: A, B and SWEET: A.
	/// </summary>
	private Dictionary<CookingPropertiesDataTable.CookingPropertyDataEntry, List<RecipeKnowledge>> CategorizeObjects(IEnumerable<RecipeKnowledge> recipes) {
		Dictionary<CookingPropertiesDataTable.CookingPropertyDataEntry, List<RecipeKnowledge>> result = new Dictionary<CookingPropertiesDataTable.CookingPropertyDataEntry, List<RecipeKnowledge>>();
		if (recipes == null) {
			return result;
		}
		CookingPropertiesDataTable.CookingPropertyDataEntry anythingCategory = this._cookingPropertyDataTable.Find(CookingProperty.ANYTHING);
		result[anythingCategory] = new List<RecipeKnowledge>();
		foreach (RecipeKnowledge recipe in recipes) {
			result[anythingCategory].Add(recipe);
			foreach (CookingProperty cookingProperty in recipe.GetPropertiesUsed()) {
				CookingPropertiesDataTable.CookingPropertyDataEntry cookingPropertyDataEntry = this._cookingPropertyDataTable.Find(cookingProperty);
				if (recipe.Status.Equals(KnowledgeStatus.DISCOVERED) && cookingPropertyDataEntry != null) {
					if (!result.ContainsKey(cookingPropertyDataEntry) || result[cookingPropertyDataEntry] == null) {
						result[cookingPropertyDataEntry] = new List<RecipeKnowledge>();
					}
					result[cookingPropertyDataEntry].Add(recipe);
				}
			}
		}
		this._castedPropertySelector.Set(result.Keys);
		return result;
	}

	private void SetObjectSelector() {
		// With no selection, or a selected category missing from the map, the recipe list is
		// emptied.
		if (this._castedPropertySelector.selectedObject != null && (this._categorizedObjects.ContainsKey(this._castedPropertySelector.selectedObject))) {
			this._castedRecipeSelector.Set(this._categorizedObjects[this._castedPropertySelector.selectedObject]);
		}
		else {
			this._castedRecipeSelector.Clear();
		}
	}

	/// <summary>
	/// Option state, selection and reset calls act only on the inner recipe selector, meaning the
	/// recipes of the current category.
	/// </summary>
	public override void DisableOption(RecipeKnowledge disableObject) {
		this._castedRecipeSelector.DisableOption(disableObject);
	}

	public override void EnableOption(RecipeKnowledge enableObject) {
		this._castedRecipeSelector.EnableOption(enableObject);
	}

	public override void EnableAll() {
		this._castedRecipeSelector.EnableAll();
	}

	public override void DisableAll() {
		this._castedRecipeSelector.DisableAll();
	}

	public override bool TrySelectObject(RecipeKnowledge obj, bool immediate = false) {
		return this._castedRecipeSelector.TrySelectObject(obj, immediate);
	}

	public override void ResetSelection() {
		this._castedRecipeSelector.ResetSelection();
	}
}
