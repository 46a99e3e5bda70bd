using ACS.SPiiPlusNET;
using Aurora.Api.Devices;
using Xunit;

namespace AuroraACS.Tests
{
    public class ACSDeviceTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Activation_connects_once(bool simulation)
        {
            var acs = new ACSDevice(simulation) { DeviceId = "ACS", Config = new ACSDeviceConfig() };

            Assert.Equal(0, acs.Activate());
            Assert.True(acs.IsActivated);
            Assert.True(acs.IsConnected);
            Assert.Equal(0, acs.Activate());
            Assert.True(acs.IsConnected);
        }
    }
}
