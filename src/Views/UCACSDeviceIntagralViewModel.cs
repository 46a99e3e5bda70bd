/*
 * Presents one ACS controller together with the motors listed by ID, and keeps their activation in
 * step with a single IsActivated flag. The constructor copies the motor IDs, builds MotorList from
 * them, wires the commands, prepares a 100 ms timer and subscribes to activation events for this
 * controller. Setting IsActivated activates the controller before its motors, or deactivates the
 * motors before the controller, then re-reads the controller's real state. VisibleChanged starts
 * and stops both this timer and the motion view model's monitoring.
 */
namespace AuroraACS.Views
{
    using Aurora;
    using Aurora.Api;
    using Aurora.Api.Manager;
    using Aurora.View;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// ACS통합장치 ViewModel
    /// </summary>
    public class UCACSDeviceIntagralViewModel : NotifyPropertyChangedBase
    {
        #region Public Properties

        /// <summary>
        /// Initial Button
        /// </summary>
        public ICommand CMD_InitAll { get; }

        /// <summary>
        /// VisibleChanged Invoke Commnad
        /// </summary>
        public ICommand CMD_VisibleChanged { get; }

        /// <summary>
        /// ACS Config Save(not use)
        /// </summary>
        public ICommand CMD_Save { get; }

        /// <summary>
        /// Save Configuration
        /// </summary>
        public ICommand CMD_SaveConfigs { get; }

        /// <summary>
        /// Get, Set Device Is Activated
        /// </summary>
        public bool IsActivated
        {
            get => isActivated;
            set
            {
                if (isActivated != value)
                {
                    isActivated = value;

                    // The change is applied before notifying, and HandleActivationChange
                    // overwrites the field with the controller's actual state, so the notification
                    // reports that state. For example, setting true while the controller's
                    // Activate fails leaves it inactive, and bound views see false.
                    HandleActivationChange(value);

                    NotifyPropertyChanged(nameof(IsActivated));
                }
            }
        }

        /// <summary>
        /// ACS이동 ViewModel
        /// </summary>
        public UCMotorMovingViewModel ACSMotionViewModel
        {
            get => this.aCSMotionViewModel;
            set => this.SetProperty(ref this.aCSMotionViewModel, value);
        }

        /// <summary>
        /// ACS 장치 설정
        /// </summary>
        public IDeviceConfig SelectedDeviceConfig => (ACS == null) ? null : this.DeviceManager.GetDeviceConfig(ACS.DeviceId);

        #endregion Public Properties

        #region PrivateFields

        private UCMotorMovingViewModel aCSMotionViewModel;
        private readonly IDeviceManager DeviceManager;
        private readonly ACSDevice ACS;
        private readonly DispatcherTimer MonitorTimer;
        private bool isActivated = false;

        /// <summary>
        /// Filled once by MakeMotorList; SaveConfigs and InitAllAxses iterate it in motor ID order.
        /// </summary>
        public List<DeviceList> MotorList { get; set; } = new List<DeviceList>();
        /// <summary>
        /// Drives both MotorList and the motor activation loops in HandleActivationChange.
        /// </summary>
        List<string> _MotorIds = new List<string>();

        #endregion PrivateFields

        #region Constructors

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="aurora"></param>
        /// <param name="deviceId"></param>
        public UCACSDeviceIntagralViewModel(IAuroraEnvironment aurora, string deviceId, List<string> motorIDs)
        {
            // Copies the entries, so later changes to the caller's list do not reach _MotorIds.
            motorIDs.ForEach(x => this._MotorIds.Add(x));

            this.DeviceManager = aurora.DeviceManager;

            this.ACSMotionViewModel = new UCMotorMovingViewModel(aurora.DeviceManager, aurora.EventObservable, deviceId, motorIDs);

            // Precondition: deviceId must name an ACSDevice; otherwise ACS is null and the next
            // line throws NullReferenceException.
            this.ACS = aurora.DeviceManager[deviceId] as ACSDevice;
            this.isActivated = ACS.IsActivated;
            // Must run after DeviceManager is assigned, since it looks up every motor through it.
            this.MakeMotorList();
            #region Command

            this.CMD_InitAll = new DelegateCommand(this.InitAllAxses);
            this.CMD_VisibleChanged = new DelegateCommand(this.VisibleChanged);
            this.CMD_Save = new DelegateCommand(this.SaveConfigs);
            this.CMD_SaveConfigs = new DelegateCommand(this.SaveConfigs);

            #endregion Command

            #region Timer

            this.MonitorTimer = new DispatcherTimer();
            this.MonitorTimer.Tick += this.OnMonitoring;
            // The timer only runs between VisibleChanged calls with true and false.
            this.MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);

            #endregion Timer

            #region Event

            // Only events whose parameter equals this controller's ID pass, and they are handled
            // on the dispatcher thread so the property change reaches the UI safely.
            aurora.EventObservable
                  .AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                  .Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                  .Select(msg => msg.Param as string)
                  .Where(x => x == this.ACS?.DeviceId)
                  .ObserveOnDispatcher()
                  .Subscribe(x => this.OnDeviceActiveChanged());

            aurora.EventObservable
                .AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                .Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                .Select(msg => msg.Param as string)
                .Where(x => x == this.ACS?.DeviceId)
                .ObserveOnDispatcher()
                .Subscribe(x => this.OnDeviceActiveChanged());

            aurora.EventObservable
                .AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
                .Merge(aurora.EventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
                .Select(msg => msg.Param as string)
                .Where(x => x == this.ACS?.DeviceId)
                .ObserveOnDispatcher()
                .Subscribe(x => this.OnDeviceActiveChanged());
            #endregion
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// 장치의 Active 여부가 변할 때 호출
        /// </summary>
        private void OnDeviceActiveChanged()
        {
            // Goes through the setter, so nothing happens when the cached value already matches.
            // If the controller was deactivated elsewhere, value is false and the still-active
            // motors get deactivated.
            this.IsActivated = ACS.IsActivated;
        }

        /// <summary>
        /// 모든 모터의 설정을 저장
        /// </summary>
        /// <param name="obj"></param>
        private void SaveConfigs(object obj)
        {
            // Saves each motor's configuration by ID; the controller's own configuration is not
            // included.
            this.MotorList.ForEach(x => this.DeviceManager.SaveDeviceConfig(x.DeviceId));
        }

        /// <summary>
        /// 모니터링중
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMonitoring(object sender, EventArgs e)
        {
            if (this.ACS.IsActivated == false)
                return;
        }

        /// <summary>
        /// 창의 표시 여부가 변경될 때 호출 (Change Timer)
        /// </summary>
        /// <param name="obj"></param>
        private void VisibleChanged(object obj)
        {
            // The command parameter must be a boxed bool, or this cast throws.
            bool value = (bool)obj;
            if (value)
            {
                this.MonitorTimer.Start();
                ACSMotionViewModel.StartMonitoring();
            }
            else
            {
                this.MonitorTimer.Stop();
                ACSMotionViewModel.StopMonitoring();
            }
        }

        /// <summary>
        /// 모든 축을 초기화
        /// </summary>
        private void InitAllAxses(object obj)
        {
            // No axis is initialized while the controller is inactive.
            if (this.ACS.IsActivated == false)
                return;

            //모든 축 확인후에 Initialize
            for (int i = 0; i < this.MotorList.Count; i++)
            {
                // Every motor must be an ACSMotor, or the null result makes the next line throw.
                ACSMotor motor = this.MotorList[i].Motor as ACSMotor;
                // Already initialized motors are skipped, so repeated presses only initialize the
                // rest.
                if (motor.IsInit == false)
                {
                    motor.Init();
                }
            }
        }

        /// <summary>
        /// Adds one entry per ID, keeping order and duplicates. The IsInit values are a snapshot
        /// taken once at construction and are not refreshed here.
        /// </summary>
        private void MakeMotorList()
        {
            foreach (var item in _MotorIds)
            {
                MotorList.Add(new DeviceList()
                {
                    Config = DeviceManager.GetDeviceConfig(item),
                    DeviceId = item,
                    Motor = DeviceManager[item],
                });
            }

            foreach (var item in this.MotorList)
            {
                ACSMotor motor = item.Motor as ACSMotor;
                item.IsInit = motor.IsInit;
            }
        }

        /// <summary>
        /// Each device is touched only when its state differs from the target, and error codes are
        /// OR-combined into result.
        /// </summary>
        private void HandleActivationChange(bool value)
        {
            if (value)
            {
                int result = ErrorType.NONE;

                // The controller is activated first so the motors it drives can follow.
                if (DeviceManager[ACS.DeviceId].IsActivated == false)
                {
                    result |= DeviceManager[ACS.DeviceId].Activate();
                }

                foreach (string dev in _MotorIds)
                {
                    if (DeviceManager[dev].IsActivated == false)
                    {
                        result |= DeviceManager[dev].Activate();
                    }
                }
            }
            else
            {
                int result = ErrorType.NONE;

                // Motors are deactivated first, then the controller, reversing the activation
                // order.
                foreach (string dev in _MotorIds)
                {
                    if (DeviceManager[dev].IsActivated == true)
                    {
                        result |= DeviceManager[dev].Deactivate();
                    }
                }

                if (DeviceManager[ACS.DeviceId].IsActivated == true)
                {
                    result |= DeviceManager[ACS.DeviceId].Deactivate();
                }
            }

            // Writes the field directly rather than the property, which avoids re-entering this
            // method and a second notification.
            this.isActivated = this.ACS.IsActivated;
        }
        #endregion Private Methods
    }
}
