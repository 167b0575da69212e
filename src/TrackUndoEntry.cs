/// <summary>
/// Pairs a piece action with the saved track it acted on.
/// </summary>
struct TrackUndoEntry
{
    public PieceAction action;
    public SavedTrack track;

    public TrackUndoEntry(PieceAction action, SavedTrack track)
    {
        this.action = action;
        this.track = track;
    }
}
