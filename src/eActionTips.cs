/// <summary>
/// The action shown in the tips and guides; the label is MainMessage "Tips/&lt;name&gt;". Non and
/// None both mean "no tip".
/// </summary>
public enum eActionTips
{
    Non,
    None = Non,
    Invalid,
    Move, MoveRun, Run, Touch, TouchGate, Hold, UnHold, Grab, UnGrab, Place, PutIn, TakeOut, Use, Open,
    Enter, GetOff, Step, StepOn, Drink, Pour, Toss, Buy, Charge, Collection, Assemble, DisposeBaggage,
    DropBaggage, KeepBaggage, LightUp, PlugIn, Rotate, Sleep, Stamp, TurnOff, TurnOn, Unlock,
}
