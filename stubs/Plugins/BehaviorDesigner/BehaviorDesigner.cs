// Stand-in for Behavior Designer (BehaviorDesigner.Runtime and its Tasks namespaces): the scripts only import the namespaces and call nothing from them.
namespace BehaviorDesigner.Runtime
{
    internal static class ImportedNamespace
    {
    }
}

namespace BehaviorDesigner.Runtime.Tasks
{
    internal static class ImportedNamespace
    {
    }
}

namespace BehaviorDesigner.Runtime.Tasks.Unity.UnityActor
{
    internal static class ImportedNamespace
    {
    }
}
