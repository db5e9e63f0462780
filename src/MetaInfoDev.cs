/// <summary>
/// Development build information shown on the dev overlay.
/// </summary>
public class MetaInfoDev : CacheBehaviour
{
}
