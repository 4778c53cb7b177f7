using UnityEngine;

// Inspector search field for a GameFlag: no effect while playing.
public class GameFlagQueryAttribute : PropertyAttribute
{
}
