/*
 * Shared enumerations for engine state, mixer type, working mode, lean and rich setpoint parameter
 * indexes, and numeric data-category codes. The setpoint enums carry display text in
 * System.ComponentModel Description attributes.
 */
using System.ComponentModel;
namespace AF1500PManager
{
    /// <summary>
    /// Members take implicit values 0 through 8 in declared order, so reordering them changes every
    /// numeric value stored or compared.
    /// </summary>
    public enum CurrentState
    {
        Power_On_State,
        Engine_Stopped_State,
        Engine_Start_Speed_State,
        Engine_Start_Binary_State,
        Engine_Running_State,
        Controlling_State,
        GCB_Open_Again_State,
        Engine_Stopping_State,
        Lost_Communication_State
    }

    /// <summary>
    /// Items come four per setpoint (load, pressure, lambda, manifold temperature), so item k of
    /// setpoint n has value 4*(n-1)+k. For example, Setpoint 3 Pressure is 4*2+1 = 9.
    /// </summary>
    public enum LEANConfigParameters
    {
        [Description("Setpoint 1 Load (KW)")]
        Setpoint1LoadLEAN = 0,
        [Description("Setpoint 1 Pressure (mBar)")]
        Setpoint1PressureLEAN = 1,
        [Description("Setpoint 1 Lambda Value")]
        Setpoint1LambdaValueLEAN = 2,
        [Description("Setpoint 1 Manifold Temperature")]
        Setpoint1ManifoldTempLEAN = 3,
        [Description("Setpoint 2 Load (KW)")]
        Setpoint2LoadLEAN = 4,
        [Description("Setpoint 2 Pressure (mBar)")]
        Setpoint2PressureLEAN = 5,
        [Description("Setpoint 2 Lambda Value")]
        Setpoint2LambdaValueLEAN = 6,
        [Description("Setpoint 2 Manifold Temperature")]
        Setpoint2ManifoldTempLEAN = 7,
        [Description("Setpoint 3 Load (KW)")]
        Setpoint3LoadLEAN = 8,
        [Description("Setpoint 3 Pressure (mBar)")]
        Setpoint3PressureLEAN = 9,
        [Description("Setpoint 3 Lambda Value")]
        Setpoint3LambdaValueLEAN = 10,
        [Description("Setpoint 3 Manifold Temperature")]
        Setpoint3ManifoldTempLEAN = 11,
        [Description("Setpoint 4 Load (KW)")]
        Setpoint4LoadLEAN = 12,
        [Description("Setpoint 4 Pressure (mBar)")]
        Setpoint4PressureLEAN = 13,
        [Description("Setpoint 4 Lambda Value")]
        Setpoint4LambdaValueLEAN = 14,
        [Description("Setpoint 4 Manifold Temperature")]
        Setpoint4ManifoldTempLEAN = 15,
        /// <summary>
        /// Total equals the 16 parameters (4 setpoints × 4 items) and must be moved if items are
        /// added.
        /// </summary>
        Total = 16
    }

    public enum MixerType
    {
        Mixer_RM814,
        Mixer_RM25,
        MiniMix,
        Mixer_Custom
    }

    /// <summary>
    /// Items come three per setpoint, with no manifold temperature, so item k of setpoint n is
    /// 3*(n-1)+k. For example, Setpoint 2 Lambda is 3*1+2 = 5.
    /// </summary>
    public enum RICHConfigParameters
    {
        [Description("Setpoint 1 Load (KW)")]
        Setpoint1LoadRICH = 0,
        [Description("Setpoint 1 Pressure (mBar)")]
        Setpoint1PressureRICH = 1,
        [Description("Setpoint 1 Lambda")]
        Setpoint1LambdaValueRICH = 2,
        [Description("Setpoint 2 Load (KW)")]
        Setpoint2LoadRICH = 3,
        [Description("Setpoint 2 Pressure (mBar)")]
        Setpoint2PressureRICH = 4,
        [Description("Setpoint 2 Lambda ")]
        Setpoint2LambdaValueRICH = 5,
        [Description("Setpoint 3 Load (KW)")]
        Setpoint3LoadRICH = 6,
        [Description("Setpoint 3 Pressure (mBar)")]
        Setpoint3PressureRICH = 7,
        [Description("Setpoint 3 Lambda")]
        Setpoint3LambdaValueRICH = 8,
        /// <summary>
        /// Total is 9, that is 3 setpoints × 3 items.
        /// </summary>
        Total = 9

    }

    public enum WorkingMode
    {
        StandAlone,
        Compact,
        J1939,
        DST_4602
    }

    /// <summary>
    /// Numbering starts at 1 and later members count up implicitly, so leanpoints is 2 and Voltage
    /// is 9. No member has the default value 0.
    /// </summary>
    public enum datatype
    {
        metersdata = 1,
        leanpoints,
        others,
        advanceconfig,
        advanceconfig_others,
        operationType,
        statusType,
        basicdata,
        Voltage
    }
    public enum shortdatatype
    {
        KTY81 = 1,
        /// <summary>
        /// RequiredBoost implicitly takes the value 2.
        /// </summary>
        RequiredBoost
    }
}
