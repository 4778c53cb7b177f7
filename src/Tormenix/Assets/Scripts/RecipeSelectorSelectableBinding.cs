/// <summary>
/// Recipe binding type: ObjectSelectorSelectableBinding closed over RecipeKnowledge, with no
/// members added.
/// </summary>
public class RecipeSelectorSelectableBinding : ObjectSelectorSelectableBinding<RecipeKnowledge> {

}
