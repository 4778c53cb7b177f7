using UnityEngine;

public class LineObjectSpawner : WorldObjectSpawner
{
	public Transform _startPosition;
	public Transform _endPosition;
	// set this to replace the number of element in the line
	public int _elementPerLine = -1;

	float _lineProgress;

	protected override Vector3 GetSpawnPosition()
	{
		Vector3 result = Vector3.Lerp(_startPosition.position, _endPosition.position, _lineProgress);
		// A step of 1/(count-1) puts the first and last elements on the two endpoints. Example: 5
		// elements step by 0.25 through 0, 0.25, 0.5, 0.75 and 1. A count of 1 makes the step
		// infinite, so every spawn lands on the start.
		_lineProgress += 1 / ((_elementPerLine > 0? _elementPerLine : _nbElementPerSpawn) - 1f);
		if(_lineProgress > 1f)
		{
			_lineProgress = 0f;
		}
		return result;
	}
}
