/*
 * Keeps the base idle-activation behaviour; its Update only defers to the base.
 */
using UnityEngine;

public class EnableWhenNoInputDemo : EnableWhenNoInput {

	protected override void Update ()
	{
		base.Update ();
	}

}
