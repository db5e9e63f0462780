/// <summary>
/// A puzzle of the stage (ghosts, sequences); each one answers IsCleared.
/// </summary>
public interface IRiddle
{
}
