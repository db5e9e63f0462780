/// <summary>
/// Effects that EffectManager.Shot instantiates by name.
/// </summary>
public enum EffectList
{
    FootStep,
    Twinkle,
    DustTwinkle,
    Symbol_ae,
}
