// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo.DisplayIMGUI): draws nothing, keeps its tint.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class DisplayIMGUI : MonoBehaviour
    {
        public Color _color = Color.white;
    }
}
