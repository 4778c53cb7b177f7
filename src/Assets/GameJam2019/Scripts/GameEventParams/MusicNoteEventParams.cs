/// <summary>
/// Event payload carrying a single music Note given at construction.
/// </summary>
public class MusicNoteEventParams : IGameEventParams {
    public Note note;
    
    public MusicNoteEventParams(Note note) {
        this.note = note;
    }
}
