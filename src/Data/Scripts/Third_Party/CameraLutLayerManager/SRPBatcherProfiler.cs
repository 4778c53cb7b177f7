using UnityEngine;

// The SRP batcher's profiling overlay the LUT renderer adds while converting sprites to meshes: a debug display,
// nothing to draw here.
public class SRPBatcherProfiler : MonoBehaviour
{
}
