namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// Ids of the guide buttons that are not IR keys, as the X200 electronics number them in a
    /// guide packet. Every other button id is an IR command code and passes through unchanged, so
    /// these ids sit above all IR codes (which end at 74) and stay within one byte.
    /// </summary>
    public enum GuideCommands
    {
        TESTERTYPE_CONFIG = 100,
        SHOWSPEED = 101,
        SHOWRPM = 102,
        SHOWWITHOUTBRAKE = 103,
        SUS_SWITCH = 104,
        PARK_SWITCH_SUS = 105,
        OVERRUN_AND_SPEED = 106,
        ANDREASSEN_TEST = 107,
        COMMAND_SWITCH_TO_SAVED_TEST = 108,
        LIFT_CENTER_TRIGGER = 109,
        LIFT_LEFT_TRIGGER = 110,
        LIFT_RIGHT_TRIGGER = 111,
        IDENT = 112,
        COMMAND_EVAL = 113,
        PRINTTEST = 114,
        GOTO_MENUPOINT = 115,
        BACK_RESET = 116,
        COMMAND_NEW_TEST = 117,
        COMMAND_NEW_TEST_LIGHT = 118,
        COMMAND_IGNORE_SUS = 119,
        UNSTABLE_PROFILE = 120,
        AUTO_ON_OFF = 121,
        SUS_ZERO_RESET = 122,
        COMMAND_CONTINUE = 123
    }

    /// <summary>
    /// The same guide buttons as the X010 numbers them; an X210 (X200 electronics showing the X010
    /// guide) translates GuideCommands into these. They too sit above all IR codes.
    /// </summary>
    public enum GuideCommand_X010
    {
        TESTERTYPE_CONFIG = 150,
        SHOWSPEED = 151,
        SHOWRPM = 152,
        SHOWWITHOUTBRAKE = 153,
        SUS_SWITCH = 154,
        PARK_SWITCH_SUS = 155,
        OVERRUN_AND_SPEED = 156,
        ANDREASSEN_TEST = 157,
        COMMAND_SWITCH_TO_SAVED_TEST = 158,
        LIFT_CENTER_TRIGGER = 159,
        LIFT_LEFT_TRIGGER = 160,
        LIFT_RIGHT_TRIGGER = 161,
        IDENT = 162,
        COMMAND_EVAL = 163,
        PRINTTEST = 164,
        GOTO_MENUPOINT = 165,
        BACK_RESET = 166,
        COMMAND_NEW_TEST = 167,
        COMMAND_NEW_TEST_LIGHT = 168,
        COMMAND_IGNORE_SUS = 169,
        UNSTABLE_PROFILE = 170,
        AUTO_ON_OFF = 171,
        SUS_ZERO_RESET = 172,
        COMMAND_CONTINUE = 173
    }
}
