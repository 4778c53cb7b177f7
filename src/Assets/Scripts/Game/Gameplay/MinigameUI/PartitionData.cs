/*
 * Stores a music partition as a list of beats that MusicMinigame plays in order, one per beat
 * slot. A beat names a note input and a lane index into the minigame's sorted position list, or
 * NONE for a rest.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Minigame/MusicPartition", order = 1)]
public class PartitionData : ScriptableObject
{
    public List<MusicBeat> _partition = new List<MusicBeat>();

    public void ClearPartition()
    {
        _partition.Clear();
    }

    /// <summary>
    /// Fills the list with size beats. About 20% are rests; the others pick a lane from 0 to 8.
    /// Lanes 7–8 become top notes, 0–2 bottom notes and 3–6 middle notes.
    /// </summary>
    public void CreateRandomPartition(int size)
    {
        int randomYPosition = 0;
        _partition.Clear();
        for (int i = 0; i < size; i++)
        {
            MusicBeat beat = new MusicBeat();
            if (UnityEngine.Random.value > 0.2f)
            {
                randomYPosition = UnityEngine.Random.Range(0, 9);
                beat.notePosition = randomYPosition;
                
                if (randomYPosition >= 7)
                {
                    beat.input = InputType.MUSIC_NOTE_TOP;
                }
                else if (randomYPosition <= 2)
                {
                    beat.input = InputType.MUSIC_NOTE_BOT;
                }
                else
                {
                    beat.input = InputType.MUSIC_NOTE_MID;
                }
            }
            else
            {
                beat.input = InputType.NONE;
            }
            
            _partition.Add(beat);
        }
    }
}

[Serializable]
public class MusicBeat
{
    public InputType input = InputType.NONE;
    /// <summary>
    /// Index into MusicMinigame's sorted note positions; 0 is the lowest.
    /// </summary>
    public int notePosition;
    public Note noteToPlay;
    
    public static List<InputType> _validInputTypes = new List<InputType> { InputType.NONE, InputType.MUSIC_NOTE_TOP, InputType.MUSIC_NOTE_MID, InputType.MUSIC_NOTE_BOT };

    /// <summary>
    /// Checks the lane against the input: top needs at least 7, bottom at most 2, middle 3–5. On a
    /// mismatch it returns false with a message; NONE always passes.
    /// </summary>
    private bool NoteHasCorrectHeight(int value, ref string errorMessage)
    {
        if (input == InputType.MUSIC_NOTE_TOP && value < 7)
        {
            errorMessage = "Note MUSIC_NOTE_TOP should probably be >= 7";
            return false;
        }

        if (input == InputType.MUSIC_NOTE_BOT && value > 2)
        {
            errorMessage = "Note MUSIC_NOTE_BOT should probably be <= 2";
            return false;
        }

        if (input == InputType.MUSIC_NOTE_MID)
        {
            if (value >= 6 || value <= 2)
            {
                errorMessage = "Note MUSIC_NOTE_MID should probably be < 6 and > 2";
                return false;
            }
        }
        
        return true;
    }
}
