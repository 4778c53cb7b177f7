/// <summary>
/// Event payload carrying one RecipeKnowledge reference given at construction.
/// </summary>
public class RecipeUnlockedEventParams : IGameEventParams
{
    public RecipeKnowledge data;

    public RecipeUnlockedEventParams(RecipeKnowledge data)
    {
        this.data = data;
    }
}
