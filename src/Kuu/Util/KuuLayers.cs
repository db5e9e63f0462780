// The project's physics/render layer numbers.
public enum KuuLayers
{
    Default = 0,
    FX = 9,
    SE = 10,
    Demo = 11,
    Demo2 = 12,
    CommFig = 15,
    ColBack = 16,
    StageBack = 18,
    StageCenter = 19,
    StageFront = 20,
}
