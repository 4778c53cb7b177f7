// Stand-in for 2D Toolkit's tk2dRuntime.TileMap namespace: the scripts only import it, so it holds no public type.
namespace tk2dRuntime.TileMap
{
    internal static class ImportedNamespace
    {
    }
}
