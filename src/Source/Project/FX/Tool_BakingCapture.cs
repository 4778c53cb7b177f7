/*
 * Renders the chosen camera, or the one on this object, into an offscreen texture and reads the
 * pixels back. The camera target and the active render texture are restored before the file is
 * written, so the camera renders as before afterwards.
 */
using System.IO;
using UnityEngine;

// Bakes frames of an effect: each capture renders the camera into a texture of the given size and writes it as the
// next numbered PNG of the output folder.
public class Tool_BakingCapture : MonoBehaviour
{
    public Camera _camera;
    public int _width = 512;
    public int _height = 512;
    public string _outputFolder = "BakingCapture";
    public string _filePrefix = "frame_";

    private int _fileCounter;

    public int FileCounter => _fileCounter;

    public void CaptureImage()
    {
        Camera captureCamera = _camera != null ? _camera : GetComponent<Camera>();
        if (captureCamera == null)
        {
            Debug.LogError("Tool_BakingCapture: no camera to capture on " + name);
            return;
        }
        // Uses a 24-bit depth buffer, with the size taken from _width and _height.
        RenderTexture renderTexture = new RenderTexture(_width, _height, 24, RenderTextureFormat.ARGB32);
        RenderTexture previousTarget = captureCamera.targetTexture;
        RenderTexture previousActive = RenderTexture.active;
        captureCamera.targetTexture = renderTexture;
        captureCamera.Render();
        RenderTexture.active = renderTexture;
        Texture2D image = new Texture2D(_width, _height, TextureFormat.ARGB32, false);
        // ReadPixels reads from RenderTexture.active, which is why that is switched to the capture
        // texture first.
        image.ReadPixels(new Rect(0, 0, _width, _height), 0, 0);
        image.Apply();
        captureCamera.targetTexture = previousTarget;
        RenderTexture.active = previousActive;

        Directory.CreateDirectory(_outputFolder);
        // The counter is padded to four digits, for example frame_0007.png. It starts at 0 for
        // each new instance and WriteAllBytes overwrites, so earlier files with the same name are
        // replaced. A relative folder resolves against the working directory.
        File.WriteAllBytes(Path.Combine(_outputFolder, _filePrefix + _fileCounter.ToString("D4") + ".png"), image.EncodeToPNG());
        _fileCounter++;
        Destroy(image);
        renderTexture.Release();
    }
}
