// Physics layer numbers by name.
public static class ELayer
{
    public const int Ground = (int)LayerType.NAVIGATION;
}
