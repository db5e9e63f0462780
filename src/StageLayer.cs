/*
 * Defines the three depth layers Front, Center and Back as fixed instances. Each has a render
 * layer, a y value and a root z from which the player, object and holdable depths are derived. The
 * index helpers give Front 0, Center 1 and Back 2, and GetNextLayer steps through that order.
 */
using UnityEngine;
using System.Linq;

public class StageLayer {
    public readonly int Layer;
    public readonly float Y;
    readonly float rootZ;

    static public int LayerToIdx(StageLayer stage_layer) {
        // Compares by reference against the three static instances.
        if(stage_layer == Front) { return 0; }
        if(stage_layer == Center) { return 1; }
        if(stage_layer == Back) { return 2; }
        Debug.LogError("Unreachable");
        return -1;
    }

    static public StageLayer GetByLayer(int layer) {
        return Lists.First(x => x.Layer == layer);
    }
    static public bool IsStageLayer(int layer) {
        return (layer == Front.Layer || layer == Center.Layer || layer == Back.Layer);
    }

    static public StageLayer GetByIdx(int idx) {
        return Lists[idx];
    }

    static public readonly StageLayer Front = new StageLayer((int)KuuLayers.StageFront, -112, -211);
    static public readonly StageLayer Center = new StageLayer((int)KuuLayers.StageCenter, -95, -104);
    static public readonly StageLayer Back = new StageLayer((int)KuuLayers.StageBack, -76, 0);

    /// <summary>
    /// Declared after the three instances because static fields initialize in text order; placed
    /// earlier, it would hold nulls.
    /// </summary>
    static readonly public StageLayer[] Lists = { Front, Center, Back };

    /// <summary>
    /// The player depth is rootZ minus 1 and the holdable depth is rootZ minus 2. For Front that
    /// gives object -211, player -212 and holdable -213.
    /// </summary>
    public float playerZ { get { return this.rootZ - 1; } }
    public float objectZ { get { return this.rootZ; } }
    public float holdableZ { get { return this.rootZ - 2; } }

    public StageLayer(int layer, float y, float root_z) {
        this.Layer = layer;
        this.Y = y;
        this.rootZ = root_z;
    }

    static public bool IsNextInRange(StageLayer current, bool isFront) {
        if(current == Front && isFront) return false;
        if(current == Back && !isFront) return false;
        return true;
    }

    static public StageLayer GetNextLayer(StageLayer current, bool isFront) {
        // Front lies toward index 0, so Center with isFront gives Front. Call IsNextInRange first,
        // because Front toward the front would index -1.
        int add_value = isFront ? -1 : 1;

        return GetByIdx(StageLayer.LayerToIdx(current) + add_value);
    }

}
