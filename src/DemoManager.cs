/// <summary>
/// Lets one host at a time own the demo state: StartDemo accepts a host only while no demo runs,
/// and EndDemo only from the host that started it.
/// </summary>
public class DemoManager : CacheBehaviour
{
    IUseStartDemo mCurrent;

    public void Init()
    {
        mCurrent = null;
    }

    public bool StartDemo(IUseStartDemo demo)
    {
        if (mCurrent != null)
        {
            UnityEngine.Debug.LogWarningFormat("Demo [{0}] is refused while [{1}] plays", demo.GetContext(), mCurrent.GetContext());
            return false;
        }
        mCurrent = demo;
        return true;
    }

    public bool EndDemo(IUseStartDemo demo)
    {
        if (mCurrent != demo)
        {
            return false;
        }
        mCurrent = null;
        return true;
    }
}
