/// <summary>
/// Wraps a string between an opening bracket colour markup with a fixed hex colour and the closing
/// [-] markup; also holds two string constants.
/// </summary>
public static class UiUtil
{
    public const string cUiTxt = "UiCommon"; // テキスト共通
    public const string cObjDescTxt = "ObjDescription";

    public static string KeyColorMarkup()
    {
        return "[77EEFF]";
    }

    public static string EndColorMarkup()
    {
        return "[-]";
    }

    public static string ToKeyLabelColor(string str)
    {
        return KeyColorMarkup() + str + EndColorMarkup();
    }
}
