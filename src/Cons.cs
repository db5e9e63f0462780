using System.Collections.Generic;

/// <summary>
/// Game-wide constants.
/// </summary>
public static class Cons
{
    /// <summary>
    /// The product levels in play order; scene names and StageInfo asset names. Index 0 is the
    /// first stage entered from the opening, which has no chapter of its own.
    /// </summary>
    public static string[] cProductLevels = { "House", "Station", "Seaside", "Museum" };

    /// <summary>
    /// Colour of keywords in talk and descriptions, as 0xRRGGBB.
    /// </summary>
    public const int cColorKeyWord = 0xFFD040;

    // Controls that may be bound in the settings, and the bindings that may be rebound there.
    public static string[] cUsableKeys = { // a-z without the debug keys E, O, P, Q
        "a", "b", "c", "d", "f", "g", "h", "i", "j", "k", "l", "m", "n", "r", "s", "t", "u", "v", "w", "x", "y", "z",
        "space", "enter", "tab", "backspace", "leftShift", "rightShift", "leftCtrl", "rightCtrl", "leftAlt", "rightAlt",
        "upArrow", "downArrow", "leftArrow", "rightArrow", "comma", "period", "slash", "semicolon", "quote", "minus",
        "equals", "leftBracket", "rightBracket", "backslash" };
    public static string[] cUsablePadButtons = { "buttonSouth", "buttonEast", "buttonWest", "buttonNorth",
        "leftShoulder", "rightShoulder", "leftTrigger", "rightTrigger", "select" };
    public static ISet<string> cRebindableActionPathsKeyboard = new HashSet<string> { "DoAction", "CancelAction", "Collection",
        "Pause", "Horizontal/Negative", "Horizontal/Positive", "Vertical/Positive", "Vertical/Negative" };
    public static ISet<string> cRebindableActionPathsGamepad = new HashSet<string> { "DoAction", "CancelAction", "Collection", "Pause" };
}
