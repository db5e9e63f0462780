// Kui: one cursor step on the button grid (x: right +1, y: up +1).
[System.Serializable]
public struct Veci2
{
    public int x;
    public int y;

    public Veci2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
