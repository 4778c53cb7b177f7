/*
 * When something enters the trigger, stops each listed music on its own layer through the music
 * manager.
 */
using UnityEngine;

public class DisableMusicOnTriggerEnter : MonoBehaviour
{
    public ManagedMusic[] _musics;
    public bool _stayOffAfterLeaving = false;

    void OnTriggerEnter2D( Collider2D collider )
    {
        foreach ( ManagedMusic m in _musics )
        {
            GameUtil.MusicManager.StopMusic( m, m._musicLayer );
        }
    }

    void OnTriggerExit2D( Collider2D collider )
    {
        // Unless told to stay off, exit reactivates the music objects' GameObjects and makes no
        // call to the manager.
        if ( !_stayOffAfterLeaving )
        {
            foreach ( ManagedMusic m in _musics )
            {
                m.gameObject.SetActive( true );
            }
        }
    }
}
