using UnityEngine;

//set breakpoint here, it will run on every domain model/all scripts are induvitually recompiled after a file gets changed, in editor only.
[ExecuteInEditMode]
public class EditorBreakpointHelper : MonoBehaviour
{
	
	
}
