/*
 * Serialized grid selector settings: piece template, optimization mode, streaming buffer size.
 */
using System;

[Serializable]
public class GridObjectSelectorSettings
{
    public SelectablePiece selectableTemplate;
    public GridOptimization optimization;
    public int streamingBufferSize;
}
