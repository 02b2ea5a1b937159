/*
 * Defines unit choices for test equipment readings: pressure, weight, brake force, pedal force,
 * deceleration, beam angle and beam intensity, plus which X200 display is used. Six of the eight
 * enums start with auto as member zero, so a default or zero value means auto. The beam intensity
 * and display enums have no auto, so their zero is lux25 and display1. Member order fixes each
 * integer value, so reordering changes what a stored or cast number means.
 */
namespace TelroZa.Core.Settings
{
    /// <summary>
    /// Intended setting types for the test equipment setting.
    /// </summary>
    public enum PressureUnitSettingsType
    {
        auto,
        bar,
        MPa,
        psi,
        kPa
    }

    public enum WeightUnitSettingsType
    {
        auto,
        Kg,
        ton,
        daN,
        lb
    }

    public enum BrakeforceUnitSettingsType
    {
        auto,
        daN,
        kN,
        lbf,
        kgf
    }

    public enum PedalforceUnitSettingsType
    {
        auto,
        daN,
        kgf,
        lbf,
        kN
    }

    public enum DecelerationUnitSettingsType
    {
        auto,
        mps2,
        pct
    }

    public enum LightBeamAngleUnitSettingsType
    {
        auto,
        cm10m,
        degrees,
        pct
    }

    public enum LightBeamIntensityUnitSettingsType
    {
        lux25,
        kcd
    }

    // 0 = display1, 1 = display2
    public enum X200displayKind
    {
        display1,
        display2
    }
}
