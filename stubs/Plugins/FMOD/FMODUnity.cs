// Stand-in for FMOD for Unity (FMODUnity): the scripts only import the namespace and call nothing from it.
namespace FMODUnity
{
    internal static class ImportedNamespace
    {
    }
}
