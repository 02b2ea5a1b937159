namespace TelroZa.Core
{
    /// <summary>
    /// Command codes for the X010 tester; CMD_NONE is -1 and means no command.
    /// </summary>
    public enum X010_IR
    {
        CMD_NONE = -1,
        CMD_PRINT = 0,
        CMD_PRINTHANDBRAKE = 1,
        CMD_STOP = 2,
        CMD_PRINTSERVICE = 3,
        CMD_PRINTGR = 4,
        CMD_RevL = 5,
        CMD_L = 6,
        CMD_LR = 7,
        CMD_R = 8,
        CMD_RevR = 9,
        CMD_UP = 10,
        CMD_DOWN = 11,
        CMD_BRAKE = 12,
        CMD_X1 = 13,
        CMD_X2 = 14,
        CMD_S1 = 15,
        CMD_7 = 16,
        CMD_8 = 17,
        CMD_9 = 18,
        CMD_F1 = 19,
        CMD_S2 = 20,
        CMD_4 = 21,
        CMD_5 = 22,
        CMD_6 = 23,
        CMD_AUTOMAN = 24,
        CMD_SUSPENSION = 25,
        CMD_1 = 26,
        CMD_2 = 27,
        CMD_3 = 28,
        CMD_4X4 = 29,
        CMD_PEDAL_IMBAL = 30,
        CMD_0 = 31,
        /// <summary>
        /// PLUS50 is 33 and MINUS50 is 32, in that order.
        /// </summary>
        CMD_PLUS50 = 33,
        CMD_MINUS50 = 32,
        CMD_SINGLE = 34,
        CMD_KMH = 41,
        CMD_M = 42,
        CMD_RESET = 43,
        CMD_HOLD = 44,
        CMD_CLEAR = 45,
        /// <summary>
        /// The lettered keys of the guide palette (X010GuideKeyPad). Each sends the code of the
        /// remote key with the same image in X010RemoteCtrlKeyPad, so most of them share a value
        /// with a command above (CMD_G is CMD_LR, CMD_SLET is CMD_CLEAR). F and H would share 6 and
        /// 8 with CMD_L and CMD_R, which the palette keys in the same dictionary, so they have
        /// codes of their own.
        /// </summary>
        CMD_LPRINT = 0,
        CMD_B = 1,
        CMD_C = 3,
        CMD_GRAPH = 4,
        CMD_E = 5,
        CMD_F = 46,
        CMD_G = 7,
        CMD_H = 47,
        CMD_I = 9,
        CMD_J = 10,
        CMD_K = 11,
        CMD_P = 19,
        CMD_U = 24,
        CMD_AFFJ = 25,
        CMD_TERMIN = 29,
        CMD_PEDAL = 30,
        CMD_MOP50 = 32,
        CMD_POP50 = 33,
        CMD_HIVIS = 34,
        CMD_Z = 41,
        CMD_H1 = 44,
        CMD_SLET = 45,
        /// <summary>
        /// Present in X010_IR but not in X010_IR_Feedback.
        /// </summary>
        CMD_KEEPALIVE = 74
    }

    /// <summary>
    /// Feedback codes for the same names differ from the send codes, so for example CMD_PRINT is 0
    /// when sent and 11 here.
    /// </summary>
    public enum X010_IR_Feedback
    {
        CMD_NONE = -1,
        CMD_PRINT = 11,
        CMD_PRINTHANDBRAKE = 13,
        CMD_STOP = 2,
        CMD_PRINTSERVICE = 12,
        CMD_PRINTGR = 10,
        CMD_RevL = 15,
        CMD_L = 38,
        CMD_LR = 0,
        CMD_R = 1,
        CMD_RevR = 14,
        CMD_UP = 33,
        CMD_DOWN = 32,
        CMD_BRAKE = 36,
        /// <summary>
        /// Several values repeat here, so casting a number back gives only one name: 12 is both
        /// CMD_PRINTSERVICE and CMD_X1, 13 both CMD_PRINTHANDBRAKE and CMD_X2.
        /// </summary>
        CMD_X1 = 12,
        CMD_X2 = 13,
        CMD_S1 = 28,
        CMD_7 = 17,
        CMD_8 = 18,
        CMD_9 = 19,
        CMD_F1 = 26,
        CMD_S2 = 37,
        CMD_4 = 20,
        CMD_5 = 21,
        CMD_6 = 22,
        CMD_AUTOMAN = 3,
        CMD_SUSPENSION = 27,
        CMD_1 = 23,
        CMD_2 = 24,
        CMD_3 = 25,
        CMD_4X4 = 4,
        CMD_PEDAL_IMBAL = 29,
        CMD_0 = 16,
        CMD_PLUS50 = 31,
        CMD_MINUS50 = 30,
        CMD_SINGLE = 5,
        CMD_KMH = 42,
        CMD_M = 43,
        CMD_RESET = 44,
        CMD_HOLD = 45,
        CMD_CLEAR = 41
    }

    /// <summary>
    /// X200 commands; many numbers match X010 feedback values, so values must not be mixed between
    /// enums.
    /// </summary>
    public enum X200_IR
    {
        CMD_NONE = -1,
        CMD_F1 = 26,
        CMD_20_200 = 27,
        CMD_AB = 28,
        CMD_PP = 29,
        CMD_STOP = 2,
        CMD_L = 38,
        CMD_R = 1,
        CMD_LR = 0,
        CMD_RevL = 15,
        CMD_RevR = 14,
        CMD_FREEZE = 8,
        CMD_FREEZEOVAL = 9,
        CMD_MAXPRESS = 30,
        CMD_PRINTTOT = 10,
        CMD_PRINTAX = 12,
        CMD_PRINTGR = 11,
        CMD_HANDBRAKE = 13,
        CMD_ZERO = 36,
        CMD_PKW_LKW = 37,
        CMD_MAXWGHT = 31,
        CMD_UP = 33,
        CMD_DOWN = 32,
        CMD_0 = 16,
        CMD_1 = 23,
        CMD_2 = 24,
        CMD_3 = 25,
        CMD_4 = 20,
        CMD_5 = 21,
        CMD_6 = 22,
        CMD_7 = 17,
        CMD_8 = 18,
        CMD_9 = 19,
        CMD_TIME = 3,
        CMD_AUTOMAN = 4,
        CMD_MM = 5,
        CMD_X1 = 41,
        CMD_X2 = 42,
        CMD_X3 = 43,
        CMD_X4 = 44,
        CMD_X5 = 45,
        CMD_KEEPALIVE = 74,
        /// <summary>
        /// The lettered keys of the guide palette (X200GuideKeyPad). Each sends the code of the
        /// remote key with the same image in X200RemoteCtrlKeyPad (CMD_G is CMD_LR, CMD_D is
        /// CMD_PRINTTOT). F, H and Y would share 38, 1 and 5 with CMD_L, CMD_R and CMD_MM, which the
        /// palette keys in the same dictionary, so they have codes of their own. CMD_PRINTTP has
        /// no key on the remote and a free code as well.
        /// </summary>
        CMD_A = 11,
        CMD_B = 13,
        CMD_C = 12,
        CMD_D = 10,
        CMD_E = 15,
        CMD_F = 49,
        CMD_G = 0,
        CMD_H = 50,
        CMD_I = 14,
        CMD_J = 33,
        CMD_K = 32,
        CMD_N = 9,
        CMD_O = 28,
        CMD_P = 26,
        CMD_S = 3,
        CMD_T = 27,
        CMD_U = 4,
        CMD_V = 29,
        CMD_W = 30,
        CMD_X = 31,
        CMD_Y = 51,
        CMD_Z = 41,
        CMD_ABC123 = 45,
        CMD_PRINTTP = 48,
        CMD_WEIGHTREG = 47
    }
}
