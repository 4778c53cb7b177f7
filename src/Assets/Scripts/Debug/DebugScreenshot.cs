using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Debug helper that saves PNG screenshots into the Screenshots folder, relative to the working
/// directory.
/// </summary>
public class DebugScreenshot : MonoBehaviour {

	public string _filename = "Screenshot";
	public int _width = 1920;
	public int _height = 1080;

	private string _defaultFolder = @"Screenshots\";


    /// <summary>
    /// Player 0's TakeScreenshot button always captures at screen size, so _width and _height only
    /// apply to direct TakeScreenshot(false) calls.
    /// </summary>
    public void Update()
    {
        if (Rewired.ReInput.players.GetPlayer(0).GetButtonDown("TakeScreenshot"))
        {
            TakeScreenshot(true);
        }
    }


	public void TakeScreenshot(bool useScreenSize = false)
	{
		StartCoroutine(SaveScreenshot_RenderToTexAsynch(_filename, _width, _height, useScreenSize));
	}

	IEnumerator SaveScreenshot_RenderToTexAsynch(string filePath, int width, int height, bool useScreenDirectly)
	{
		// Waits for the end of the frame so that rendering has finished before pixels are read.
		yield return new WaitForEndOfFrame();

		if (!Directory.Exists(_defaultFolder))
		{
			Directory.CreateDirectory(_defaultFolder);
		}

		if (!useScreenDirectly)
		{
			RenderTexture rt = new RenderTexture(width, height, 24);
			Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
			byte[] bytes;

			//Get all cameras!
			Camera[] cams = Camera.allCameras; //n.b. Gets enabled & inactive, doesn't find disabled cameras!

			for (int c = 0; c < cams.Length; c++)
			{
				// Only cameras with no target texture of their own are drawn into rt, in
				// Camera.allCameras order, so later cameras draw over earlier ones.
				if (cams[c].targetTexture == null)
				{
					//Force the camera to render to the render texture we have.
					cams[c].targetTexture = rt;
					//The important bit - tell it to render!
					cams[c].Render();
					//Set it back to where it was.
					cams[c].targetTexture = null;
				}
			}

			//Now we should have a load of camera renders blended onto the render texture we created, we need to collect these together and put them into the png!
			RenderTexture.active = rt;
			//Should read all the pixels in the render texture into the screen shot texture.
			screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);

			//Reset stuff.
			GameUtil.mainCamera.targetTexture = null;
			RenderTexture.active = null;
			GameObject.Destroy(rt);

			// Encoding and writing happen on the next frame, after the render texture has been
			// released.
			yield return 0;

			//Convert that whole thing into a png!
			bytes = screenShot.EncodeToPNG();

			GameObject.Destroy(screenShot);

			// With _filename "Screenshot" at 14:05:09 this writes
			// Screenshots\Screenshot_14_05_09.png.
			FileStream file = File.OpenWrite(_defaultFolder + filePath + "_" + System.DateTime.Now.ToString("HH_mm_ss") +
			                                 ".png");
			file.Write(bytes, 0, bytes.Length);
			file.Close();
		}
		else
		{
			// The width and height arguments are replaced here, so the inspector size is ignored
			// in this branch.
			width = Screen.width;
			height = Screen.height;
			Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
			screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			screenShot.Apply();

			byte[] bytes = screenShot.EncodeToPNG();
			GameObject.Destroy(screenShot);

            FileStream file = File.OpenWrite(_defaultFolder + filePath + "_" + System.DateTime.Now.ToString("hh_mm_ss") + ".png");
			file.Write(bytes, 0, bytes.Length);
			file.Close();
		}
	}
}
