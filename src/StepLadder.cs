/// <summary>
/// The step ladder of the ball coaster; BallCoaster finds its object by this name.
/// </summary>
public class StepLadder : CacheBehaviour
{
}
