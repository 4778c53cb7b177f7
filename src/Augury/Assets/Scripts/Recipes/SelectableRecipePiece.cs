// A recipe in the recipe book's list: its element shows the recipe (a learned one by name, the others as unknown).
public class SelectableRecipePiece : SelectableObjectPiece<RecipeKnowledge> {
    public RecipeElement _element;

    protected override void OnObjectChanged(RecipeKnowledge oldRecipe, RecipeKnowledge newRecipe) {
        base.OnObjectChanged(oldRecipe, newRecipe);
        if (newRecipe != null) {
            _element.Initialize(newRecipe);
        }
    }
}
