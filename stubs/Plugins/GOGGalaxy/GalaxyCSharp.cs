// Stand-in for the GOG Galaxy SDK (GalaxyCSharp.Types): the scripts only import the namespace; the GOG platform class they name is not in src.
namespace GalaxyCSharp.Types
{
    internal static class ImportedNamespace
    {
    }
}
