/*
 * Backs the IO panel for one ACS IO device. The constructor looks up the device and its
 * ACSIOConfig through the environment's device manager and publishes the config's input and output
 * address lists. It also listens for device activation and deactivation events, filtered to this
 * device id and moved onto the dispatcher thread, and reloads the lists when the device reports
 * itself active. The get and set commands read or write a single output bit chosen by Port and
 * Bit, with Value holding 0 or 1.
 */
using Aurora;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Input;

namespace AuroraACS.Views
{

    public class ACSIOViewModel : NotifyPropertyChangedBase
    {
        public ICommand CMD_VisibleChanged { get; private set; }
        public List<AddrInfo> BitInputs { get => bitInputs; set => SetProperty(ref bitInputs, value); }
        public List<AddrInfo> BitOutputs { get => bitOutputs; set => SetProperty(ref bitOutputs, value); }
        private List<AddrInfo> bitInputs = new List<AddrInfo>();
        private List<AddrInfo> bitOutputs = new List<AddrInfo>();

        private int port;
        private int bit;
        private int val;
        private DelegateCommand cmdGetValue;
        private DelegateCommand cmdSetValue;

        private readonly IDeviceManager _DeviceManager;
        private ACSIO _acsIO;
        private IAuroraEnvironment _auroraEnv;

        public int Port { get => port; set => SetProperty(ref port, value); }

        public int Bit { get => bit; set => SetProperty(ref bit, value); }
        public int Value { get => val; set => SetProperty(ref val, value); }
        /// <summary>
        /// Built on first access and then reused, so bindings always receive the same command
        /// instance.
        /// </summary>
        public ICommand CmdGetValue
        {
            get
            {
                if (cmdGetValue == null)
                {
                    cmdGetValue = new DelegateCommand(PerformCmdGetValue);
                }
                return cmdGetValue;
            }
        }
        public ICommand CmdSetValue
        {
            get
            {
                if (cmdSetValue == null)
                {
                    cmdSetValue = new DelegateCommand(PerformCmdSetValue);
                }
                return cmdSetValue;
            }
        }

        private void PerformCmdGetValue(object commandParameter)
        {
            // Outputs are addressed linearly as Port*8+Bit, so port 2, bit 3 gives index 19; an
            // out-of-range port or bit reads nothing, as in the set command below.
            if (Port < 0 || Port > 15 || Bit < 0 || Bit > 7)
                return;
            Value = _acsIO.ReadOutputIO(Port * 8 + Bit) ? 1 : 0;
        }
        private void PerformCmdSetValue(object commandParameter)
        {
            // An out-of-range port or bit makes the write return without doing anything; a port
            // has 8 bits, as the index Port*8+Bit assumes.
            if (Port < 0 || Port > 15 || Bit < 0 || Bit > 7)
                return;
            // Any positive Value writes true; zero or a negative number writes false.
            _acsIO.WriteOutputIO(Port * 8 + Bit, Value > 0);
        }

        /// <summary>
        /// deviceId must name an ACSIO whose config is an ACSIOConfig, because both cast results
        /// are used straight away without a null check.
        /// </summary>
        public ACSIOViewModel(string deviceId, IAuroraEnvironment aurora)
        {
            _DeviceManager = aurora.DeviceManager;
            _acsIO = _DeviceManager[deviceId] as ACSIO;
            _auroraEnv = aurora;
            var config = _DeviceManager.GetDeviceConfig(_acsIO.DeviceId) as ACSIOConfig;
            BitInputs = config.InputList;
            BitOutputs = config.OutputList;

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            // Deactivation events reach DeviceActivated too, and ObserveOnDispatcher makes the
            // list updates run on the UI thread.
            aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED").Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
              .Select(msg => msg.Param as string)
              .Where(x => x == deviceId)
              .ObserveOnDispatcher()
              .Subscribe(x => DeviceActivated());
        }
        /// <summary>
        /// Reloads only while the device is active, so after a deactivation the panel keeps showing
        /// the last loaded lists.
        /// </summary>
        private void DeviceActivated()
        {
            if (_acsIO.IsActivated)
            {
                var config = _DeviceManager.GetDeviceConfig(_acsIO.DeviceId) as ACSIOConfig;
                BitInputs = config.InputList;
                BitOutputs = config.OutputList;
            }
        }
        private void VisibleChanged(object obj)
        {
        }
        private void OnMonitoring(object sender, EventArgs e)
        {
        }
    }
}
