using Aurora.Api;
using Aurora.Api.Devices;
using Newtonsoft.Json;
using System.ComponentModel;

namespace AuroraACS
{
    /// <summary>
    /// Per-axis limits and speed presets. MoveRange gates every Move, and the L, M and H presets
    /// feed jog, move speed, acceleration, deceleration and jerk (ten times the acceleration).
    /// </summary>
    public partial class ACSMotorConfig : IDeviceConfig
    {
        public ACSMotorConfig()
        {
        }

        /// <summary>
        /// The motor class does not read this.
        /// </summary>
        public IConnConfig ConnConfig { get; set; }

        /// <summary>
        /// Motor가 허용한 최대 저속 Jog Speed [Unit : mm/s]
        /// </summary>
        [DisplayName("Low Jog Speed")]
        [Description("Allowable minimum speed of Motor for Jog Move")]
        [DefaultValue(0)]
        public double LowJogSpeed { get; set; } = 100;

        /// <summary>
        /// Motor가 허용한 최대 중속 Jog Speed [Unit : mm/s]
        /// </summary>
        [DisplayName("Mid Jog Speed")]
        [Description("Allowable mid speed of Motor for Jog Move")]
        [DefaultValue(0)]
        public double MidJogSpeed { get; set; } = 300;

        /// <summary>
        /// Motor가 허용한 최대 고속 Jog Speed [Unit : mm/s]
        /// </summary>
        [DisplayName("High Jog Speed")]
        [Description("Allowable maximum speed of Motor for Jog Move")]
        [DefaultValue(0)]
        public double HighJogSpeed { get; set; } = 500;

        /// <summary>
        /// Motor가 허용한 최대 저속 이동 Speed [Unit : mm/s]
        /// </summary>
        [DisplayName("Low Move Speed")]
        [Description("Allowable minimum speed of Motor for Point Move")]
        [DefaultValue(0)]
        public double LowMoveSpeed { get; set; } = 100;

        /// <summary>
        /// Motor가 허용한 최대 중속 이동 Speed [Unit : mm/s]
        /// </summary>
        [DisplayName("Mid Move Speed")]
        [Description("Allowable mid speed of Motor for Point Move")]
        [DefaultValue(0)]
        public double MidMoveSpeed { get; set; } = 200;

        /// <summary>
        /// Motor가 허용한 최대 고속 이동 Speed [Unit : mm/s]
        /// </summary>
        [DisplayName("High Move Speed")]
        [Description("Allowable high speed of Motor for Point Move")]
        [DefaultValue(0)]
        public double HighMoveSpeed { get; set; } = 300;


        /// <summary>
        /// Motor가 허용한 최대 저속 가속도 [Unit : mm/s]
        /// </summary>
        [DisplayName("Low Move Acceleration")]
        [Description("Allowable minimum acceleration of Motor")]
        [DefaultValue(0)]
        public double LowMoveAcc { get; set; } = 1000;

        /// <summary>
        /// Motor가 허용한 최대 중속 가속도 [Unit : mm/s]
        /// </summary>
        [DisplayName("Mid Move Acceleration")]
        [Description("Allowable mid acceleration of Motor")]
        [DefaultValue(0)]
        public double MidMoveAcc { get; set; } = 1000;

        /// <summary>
        /// Motor가 허용한 최대 고속 가속도 [Unit : mm/s]
        /// </summary>
        [DisplayName("High Move Acceleration")]
        [Description("Allowable high acceleration of Motor")]
        [DefaultValue(0)]
        public double HighMoveAcc { get; set; } = 1000;

        /// <summary>
        /// Motor가 허용한 이동 가능 Position Range [유니트 : mm]
        /// </summary>
        [DisplayName("Move Range(mm)")]
        [Description("Allowable position range of Motor")]
        public Range<double> MoveRange { get; set; }

        /// <summary>
        /// Motor가 허용한 Velocity Range [유니트 : mm/s]
        /// </summary>
        [DisplayName("Max Velocity Range(mm/s)")]
        [Description("Allowable velocity range of Motor")]
        public Range<double> VelocityRange { get; set; }
    }
}
