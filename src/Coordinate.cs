/*
 * Serializable save point made of an area name, a world position and a facing flag.
 * MakeCurrentCoordinate fills one from the live player and the scene's current stage area.
 * MakeDebugString prints it on three lines.
 */
using System;
using UnityEngine;

[Serializable]
public class Coordinate
{
    public string mAreaName;
    [SerializeField] private Vec3 mPosition;
    public bool mIsRight;

    /// <summary>
    /// Backed by the serialized Vec3 field: each get converts it to a Vector3 and each set builds a
    /// new Vec3.
    /// </summary>
    public Vector3 Position
    {
        get => mPosition.toVector3;
        set => mPosition = new Vec3(value);
    }
    
    public static Coordinate MakeCurrentCoordinate()
    {
        Coordinate coordinate = new Coordinate
        {
            Position = Player.Instance.transform.position
        };
        var stage_area = SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea;
        coordinate.mAreaName = stage_area.gameObject.name;
        coordinate.mIsRight = Player.Instance.IsLookRight();
        return coordinate;
    }

    public string MakeDebugString()
    {
        return "Area:" + mAreaName + "\n" +
               string.Format("Pos:{0}\n", this.Position) +
               string.Format("Right:{0}\n", this.mIsRight);
    }
}
/** Coordinate **/
