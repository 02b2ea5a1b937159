namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Lamps a headlight tester reports, valued as the keys of CommHeadlight.LightTypeDict
    /// (1 high beam left, 3 low beam left, 5 fog left, 6 fog right, 7 and 8 the second pair).
    /// </summary>
    public enum LightType : byte
    {
        Hb_high = 0x01,
        Hb_low = 0x03,
        Fog_front = 0x05,
        Fog_rear = 0x06,
        Direction_left = 0x07,
        Direction_right = 0x08
    }
}
