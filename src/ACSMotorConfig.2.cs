using Aurora.Api;
using Aurora.Api.Devices.Motor;
using PropertyTools.DataAnnotations;

namespace AuroraACS
{
    public class ACSMotorConfig : BaseConfig
    {
        [ReadOnly(true)]
        public string Name { get; set; }
        public double HighJogSpeed { get; set; } = 500;
        public double MidJogSpeed { get; set; } = 300;
        public double LowJogSpeed { get; set; } = 100;
        public double Acceleration { get; set; } = 1000;
        public double ManualAcceleration { get; set; } = 1000;
        public double LowMoveSpeed { get; set; } = 100;
        public double LowMoveAcc { get; set; } = 1000;
        public double MidMoveSpeed { get; set; } = 200;
        public double MidMoveAcc { get; set; } = 1000;
        public double HighMoveSpeed { get; set; } = 300;
        public double HighMoveAcc { get; set; } = 1000;

        public ACSMotorConfig(string motorName)
        {
            // ConnConfig is set to null here, so this config carries only motion parameters.
            ConnConfig = null;
            Name = motorName;
            // Default travel range is 0 to 1800 and velocity range 0 to 500; the velocity ceiling
            // equals the HighJogSpeed default of 500.
            MoveRange = (0d, 1800d);
            VelocityRange = (0u, 500u);
        }
    }
}
