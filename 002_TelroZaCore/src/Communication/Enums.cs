using System.Collections.Generic;
using System.Linq;

namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Commands that org the brakeconductor can interpret, external.
    /// </summary>
    public enum WIN3200
    {
        /// <summary>
        /// List of commands WIN3200 can interpret, from FC
        /// </summary>
        // Start Smoke Stink Test
        Smoke_StartA_S = 0x53,
        /// <summary>
        /// Each code is the ASCII code of its trailing letter, for example S = 0x53 and A = 0x41.
        /// </summary>
        Smoke_StartB_A = 0x41,
        Smoke_Zero_Z = 0x5a,

        // Automatic Smoke Test
        Smoke_DataAndStatusA_D = 0x44,
        Smoke_DataAndStatusB_E = 0x45,
        Smoke_KeyboardStatus_F = 0x46,
        Smoke_AccResult_T = 0x54,
        Smoke_AccCurve_O = 0x4f,
        Smoke_CommandButton_J = 0x4a,
        Smoke_GasTemperature_g = 0x67,
        Smoke_RPM_u = 0x75,
        Smoke_OpacityLimit_y = 0x79,
        Smoke_OpacityResult_r = 0x72,
        Smoke_AccTime_z = 0x7a,

        // Start Gas OBD Test
        Gas_Start_B = 0x42,
        /// <summary>
        /// Gas codes follow the same letter rule: B = 0x42, C = 0x43.
        /// </summary>
        Gas_Zero_C = 0x43,

        // Automatic Gas Test
        Gas_Pressure_H = 0x48,
        /// <summary>
        /// M = 0x4D and L = 0x4C, so the A/B pair runs in reverse alphabetical order.
        /// </summary>
        Gas_DataAndStatusA_M = 0x4D,
        Gas_DataAndStatusB_L = 0x4C,
        Gas_KeyboardStatus_N = 0x4E,
        Gas_CommandButton_I = 0x49,
        // Automatic OBD Test
        EOBD_n = 0x6e,
        /// <summary>
        /// Toggles the pump NOX
        /// </summary>
        TogglePump = 0x50,
        /// <summary>
        /// For NOX - Quits the current foreground screen. Sends "QUIT" to WIN3200
        /// </summary>
        Quit = 0x51
    }

    /// <summary>
    /// Commands sent to the X010. Guide (0x60) is the protocol UpdateGuide handles.
    /// </summary>
    public enum X010_Send
    {
        Request_Config = 0x5C,
        Set_Config = 0x5D,
        Guide = 0x60,
        Config = 0x80,
        /// <summary>
        /// Written in decimal (250), unlike its hex neighbours.
        /// </summary>
        Set_DateTime = 250
    }
}
