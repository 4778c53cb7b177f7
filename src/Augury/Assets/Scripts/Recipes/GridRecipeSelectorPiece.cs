/// <summary>
/// A grid selector piece for RecipeKnowledge that adds nothing to its generic base.
/// </summary>
public class GridRecipeSelectorPiece : GridObjectSelectorPiece<RecipeKnowledge> { }
