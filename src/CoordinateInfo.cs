/*
 * Asset wrapper around a single Coordinate; ChapterInfo holds a reference to one.
 */
using UnityEngine;

public class CoordinateInfo : ScriptableObject
{
    public Coordinate mCoordinate;
}
