/*
 * Holds one device's id, config and device object for display in a list; only IsInit raises change
 * notifications.
 */
using Aurora;
using Aurora.View;
using System.Reactive.Linq;


namespace AuroraACS.Views
{
    public class DeviceList : NotifyPropertyChangedBase
    {
        private bool isInit = false;
        public string DeviceId { get; set; }
        public Aurora.Api.IDeviceConfig Config { get; set; }
        public Aurora.Api.Device Motor { get; set; }
        public bool IsInit { get => isInit; set => SetProperty(ref isInit, value); }
    }
}
