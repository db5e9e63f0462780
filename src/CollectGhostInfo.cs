/*
 * Asset holding one ghost progress state per progress index; an index past the array's end never
 * counts as to-do.
 */
using UnityEngine;

public class CollectGhostInfo
    : ScriptableObject
{
    public string Id => name;

    public GhostProgressState[] mProgressStates;

    public bool IsProgressToDo( int progress_idx )
    {
        if( progress_idx >= mProgressStates.Length ){ return false; }
        return mProgressStates[progress_idx] == GhostProgressState.ToDo;
    }
}
