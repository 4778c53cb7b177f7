using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// Like DebugScreenshot, but renders a single camera and writes the file relative to the working
/// directory, with no folder.
/// </summary>
public class DebugScreenshotSpecificCam : MonoBehaviour {

	public string _filename = "Screenshot";
	public int _width = 1920;
	public int _height = 1080;
    public Camera _camera;

	public void TakeScreenshot(bool useScreenSize = false)
	{
		StartCoroutine(SaveScreenshot_RenderToTexAsynch(_filename, _width, _height, useScreenSize));
	}
	
	IEnumerator SaveScreenshot_RenderToTexAsynch(string filePath, int width, int height, bool useScreenDirectly)
	{
		yield return new WaitForEndOfFrame();
		// A null _camera falls back to a screen capture even when a custom size was asked for.
		if (!useScreenDirectly && _camera != null)
		{
			// ARGB32 on both the render texture and the texture keeps the alpha channel in the
			// PNG.
			RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
            Texture2D screenShot = new Texture2D(width, height, TextureFormat.ARGB32, false);
			
            // A camera that already has a target texture is not rendered here, so the capture
            // reads an empty rt.
            if (_camera.targetTexture == null)
            {
                //Force the camera to render to the render texture we have.
                _camera.targetTexture = rt;
                //The important bit - tell it to render!
                _camera.Render();
                //Set it back to where it was.
                _camera.targetTexture = null;
            }
			
			//Now we should have a load of camera renders blended onto the render texture we created, we need to collect these together and put them into the png!
			RenderTexture.active = rt;
			//Should read all the pixels in the render texture into the screen shot texture.
			screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			
			//Reset stuff.
            _camera.targetTexture = null;
			RenderTexture.active = null;
			GameObject.Destroy(rt);
			
			yield return 0;
			
			//Convert that whole thing into a png!
            var bytes = screenShot.EncodeToPNG();
			
			GameObject.Destroy(screenShot);
			
			// With _filename "Shot" at 2:05:09 this writes Shot_02_05_09.png.
			FileStream file = File.OpenWrite(filePath + "_" + System.DateTime.Now.ToString("hh_mm_ss") +".png");
			file.Write(bytes, 0, bytes.Length);
			file.Close();
		}
		else
		{
			// Screen size replaces the requested size, as in the camera-less case.
			width = Screen.width;
			height = Screen.height;
			Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);
			screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			screenShot.Apply();
			
			byte[] bytes = screenShot.EncodeToPNG();
			GameObject.Destroy(screenShot);
			
			FileStream file = File.OpenWrite(filePath + "_" + System.DateTime.Now.ToString("hh_mm_ss") + ".png");
			file.Write(bytes, 0, bytes.Length);
			file.Close();
		}
	}
}
