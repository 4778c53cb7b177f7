/*
 * A color manager whose ModifyColor adds the two colors instead of multiplying them.
 */
using UnityEngine;

public class Tk2dAdditiveColorManager : Tk2dColorManager {
	public override Color ModifyColor (Color oldColor, Color color){
		return oldColor + color;		
	}
}
