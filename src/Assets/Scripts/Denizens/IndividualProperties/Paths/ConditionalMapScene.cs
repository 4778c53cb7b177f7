using UnityEngine;

/// <summary>
/// Conditional for providing alternate SceneField references based on flag
/// </summary>
[System.Serializable]
public struct ConditionalMapScene
{
    public GameFlag flag;
    public SceneField scene;

    // For dynamic boat travel calculation, this provides the distance
    public BalanceDataProperty travelDistancePerUnit;
}
