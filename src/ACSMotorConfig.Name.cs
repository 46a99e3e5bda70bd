/*
 * Holds a motor config's read-only name and acceleration defaults; the constructor clears the
 * connection config and sets move range 0–1800 and velocity range 0–500.
 */
using Aurora.Api;
using PropertyTools.DataAnnotations;

namespace AuroraACS
{
    public partial class ACSMotorConfig
    {
        [ReadOnly(true)]
        public string Name { get; set; }
        public double Acceleration { get; set; } = 1000;
        public double ManualAcceleration { get; set; } = 1000;

        public ACSMotorConfig(string motorName)
        {
            ConnConfig = null;
            Name = motorName;
            MoveRange = (0d, 1800d);
            VelocityRange = (0u, 500u);
        }
    }
}
