/*
 * Opens the configured URL and skips the base menu activation.
 */
using UnityEngine;
using UnityEngine.Networking;

public class OpenUrlMenuAction : BaseMenuAction
{
	public string _url = "www.gamestudio.example";

    public override void Activate()
    {
		Application.OpenURL(_url);
    }
}
