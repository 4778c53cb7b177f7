/*
 * Activity log entry for a learned recipe: Set stores the recipe and shows its sprite and the
 * display name of its first stage's output.
 */
using TMPro;
using UnityEngine.UI;

public class RecipeLearnedMessage : ActivityLogMessage {
	public TextMeshProUGUI _recipeNameText;

	public Image _recipeSprite;

	public RecipeKnowledge currentKnowledge { get; private set; }

	public void Set(RecipeKnowledge recipe) {
		this.currentKnowledge = recipe;
		this._recipeSprite.sprite = recipe.recipeSprite;
		this._recipeNameText.text = recipe._stages[0].output.displayName;
	}
}
