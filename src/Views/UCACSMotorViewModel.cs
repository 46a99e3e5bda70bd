/*
 * Drives one ACS motor axis from a WPF panel: the constructor looks the motor up by device id and
 * binds each command to a motor call. Two DispatcherTimers poll the motor, one for status flags
 * every 300 ms and one for position and velocity every 100 ms, and they run only between a
 * VisibleChanged(true) and a VisibleChanged(false). Showing the panel reloads acceleration,
 * deceleration, jerk and jog speed, which the absolute and incremental moves then send to the
 * motor along with the bound target and speed. A buffer run sets IsBufferRunning, and the motor's
 * completion callback clears it.
 */
using Aurora.Api;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Windows.Input;
using System.Windows.Threading;
using Aurora.Api.Devices;
using Device = Aurora.Api.Device;

namespace AuroraACS.Views
{
    class UCACSMotorViewModel : NotifyPropertyChangedBase
    {
        private readonly Logger LOG = new Logger("ACSMotor");

        /// <summary>
        /// Plus and minus hardware limit states, written each status tick from IsHPLimit and
        /// IsHNLimit.
        /// </summary>
        private bool bSensor_P;
        private bool bSensor_M;
        private bool bSensor_H;

        /// <summary>
        /// Software limit states, written each status tick from IsSPLimit and IsSNLimit.
        /// </summary>
        private bool isSPSensor = false;
        private bool isSNSensor = false;

        private bool bInPosition;
        private double dCurrentPos = 12345.6;
        public double dCmdPos = 45678.9;
        public double dVelocity = 0;
        /// <summary>
        /// Nullable, so IsInit stays null until the first status tick assigns it.
        /// </summary>
        private bool? isInit;
        private bool bServoAlarm;

        private bool isMoving;
        private bool isBufferRunnning;

        /// <summary>
        /// Motion profile values read straight from these fields by MoveABS and MoveINC, so edits
        /// made through ACSAcc, ACSDec and ACSJerk take effect on the next move.
        /// </summary>
        private double aCSAcc;
        private double aCSDec;
        private double aCSJerk;

        private double homeRate = 0.0;

        #region Contructor

        /// <summary>
        /// Timers are created here but not started; polling begins only when VisibleChanged
        /// receives true.
        /// </summary>
        public UCACSMotorViewModel(IDeviceManager devMngr, string deviceId)
        {
            DeviceManager = devMngr;
            DeviceId = deviceId;
            // The "as" cast leaves ActivatedMotor null when the device under this id is not an
            // ACSMotor, and every command and tick dereferences it.
            ActivatedMotor = DeviceManager[deviceId] as ACSMotor;

            CMD_VisibleChanged = new DelegateCommand(VisibleChanged);
            CMD_Init = new DelegateCommand(Init);
            CMD_ClearAlarm = new DelegateCommand(ClearAlarm);
            CMD_Home = new DelegateCommand(Home);
            CMD_RunBuffer = new DelegateCommand(RunBuffer);
            CMD_MoveABS = new DelegateCommand(MoveABS);
            CMD_MoveINC = new DelegateCommand(MoveINC);
            CMD_StopSlow = new DelegateCommand(StopSlow);
            CMD_StopEmergency = new DelegateCommand(StopEmergency);

            MonitorTimer = CreateTimer(TIMESPAN_NORMAL, OnMonitorTime);
            CurrentPosUpdateTimer = CreateTimer(TIMESPAN_FREQUENT, OnCurrentPosUpdateTime);
            // Position, command position and velocity refresh every 100 ms, faster than the
            // status monitor.
            CurrentPosUpdateTimer.Interval = TIMESPAN_FREQUENT;
        }

        /// <summary>
        /// Tick is raised on the dispatcher thread that created the timer, so the property setters
        /// called from the callbacks raise change notifications on that thread.
        /// </summary>
        private DispatcherTimer CreateTimer(TimeSpan interval, Action onTime)
        {
            var t = new DispatcherTimer();
            t.Tick += (s, e) => onTime();
            t.Interval = interval;
            return t;
        }

        #endregion

        #region ICommands

        public ICommand CMD_VisibleChanged { get; }
        public ICommand CMD_Init { get; }
        public ICommand CMD_ClearAlarm { get; }
        public ICommand CMD_Home { get; }
        public ICommand CMD_RunBuffer { get; }
        public ICommand CMD_MoveABS { get; }
        public ICommand CMD_MoveINC { get; }
        public ICommand CMD_StopSlow { get; }
        public ICommand CMD_StopEmergency { get; }

        /// <summary>
        /// The command parameter must be a boxed bool, or the cast throws.
        /// </summary>
        void VisibleChanged(object obj)
        {
            bool isVisible = (bool)obj;
            if (isVisible)
            {
                // Read fresh on each show, so the panel starts from the controller's current
                // profile and not from values left over from the last time it was shown.
                var motorConfig = DeviceManager.GetDeviceConfig(ActivatedMotor.DeviceId) as ACSMotorConfig;

                ACSAcc = ActivatedMotor.GetAcceleration();
                ACSDec = ActivatedMotor.GetDeceleration();
                ACSJerk = ActivatedMotor.GetJerk();
                // Overwrites any jog speed the user entered earlier with the config's mid jog
                // speed each time the panel is shown.
                JogSpeed = motorConfig.MidJogSpeed;

                // Both timers start together here and stop together below, so no polling runs
                // while the panel is hidden.
                MonitorTimer.Start();
                CurrentPosUpdateTimer.Start();
            }
            else
            {
                MonitorTimer.Stop();
                CurrentPosUpdateTimer.Stop();
            }
        }

        /// <summary>
        /// Runs every 300 ms; SetProperty is used by each setter, so a change notification follows
        /// each assignment through that helper.
        /// </summary>
        void OnMonitorTime()
        {
            IsInit = ActivatedMotor.IsInit;
            IsServoAlarm = ActivatedMotor.IsAlarm();
            IsMoving = ActivatedMotor.IsMoving();

            IsInPos = ActivatedMotor.ReadInposition();
            IsPSensor = ActivatedMotor.IsHPLimit();
            IsMSensor = ActivatedMotor.IsHNLimit();
            IsSPSensor = ActivatedMotor.IsSPLimit();
            IsSNSensor = ActivatedMotor.IsSNLimit();
        }

        /// <summary>
        /// Runs every 100 ms so position and velocity readouts track motion more closely than the
        /// status flags.
        /// </summary>
        void OnCurrentPosUpdateTime()
        {
            CurrentPos = ActivatedMotor.GetActualPos();
            CmdPos = ActivatedMotor.GetReferencePosition();
            Velocity = ActivatedMotor.GetFeedbackVelocity();
        }

        void Init(object obj)
        {
            ActivatedMotor.Init();
        }

        internal void StopEmergency(object obj)
        {
            ActivatedMotor.EmergencyStop();
        }

        void StopSlow(object obj)
        {
            ActivatedMotor.Stop();
        }

        /// <summary>
        /// JogUp sends JogDirection.minus and JogDown sends JogDirection.plus, both at the current
        /// JogSpeed.
        /// </summary>
        internal void JogUp()
        {
            ActivatedMotor.Jog((int)JogDirection.minus, JogSpeed);
        }

        internal void JogDown()
        {
            ActivatedMotor.Jog((int)JogDirection.plus, JogSpeed);
        }

        internal void Home(object obj)
        {
            ActivatedMotor.Home();
        }

        internal void ClearAlarm(object obj)
        {
            ActivatedMotor.ClearAlarm();
        }

        internal void ServoOn(bool isOn)
        {

        }

        /// <summary>
        /// Target first, then velocity, acceleration, deceleration and jerk, and Move last, so the
        /// move starts with the values just written from TargetPos, Speed and the profile fields.
        /// </summary>
        private void MoveABS(object obj)
        {
            ActivatedMotor.SetTargetPos(TargetPos);
            ActivatedMotor.SetVelocityImm(Speed);
            ActivatedMotor.SetAccelerationImm(aCSAcc);
            ActivatedMotor.SetDecelerationImm(aCSDec);
            ActivatedMotor.SetJerkImm(aCSJerk);

            ActivatedMotor.Move();
            LOG.D($"Motion MoveABS : {TargetPos}, Speed : {Speed}");
        }

        private void MoveINC(object obj)
        {
            // Same sequence as MoveABS, but the target is passed with TargetPosType.INCREMENTAL.
            ActivatedMotor.SetTargetPos(TargetPos, type: TargetPosType.INCREMENTAL);
            ActivatedMotor.SetVelocityImm(Speed);
            ActivatedMotor.SetAccelerationImm(aCSAcc);
            ActivatedMotor.SetDecelerationImm(aCSDec);
            ActivatedMotor.SetJerkImm(aCSJerk);
            ActivatedMotor.Move();
            LOG.D($"Motion MoveInc : {TargetPos}, Speed : {Speed}");
        }

        /// <summary>
        /// A null or empty Buffer shows a dialog and returns before IsBufferRunning is set;
        /// otherwise the flag is raised before the run starts and ProgramEnd is handed over as the
        /// completion callback.
        /// </summary>
        internal void RunBuffer(object obj)
        {
            if (string.IsNullOrEmpty(Buffer))
            {
                MessageUtil.CreateAndShowMessageDialog("Fail", "label is empty");
                return;
            }

            IsBufferRunning = true;
            ActivatedMotor.RunBuffer(Buffer, ProgramEnd);
        }

        /// <summary>
        /// Clears the running flag only when the reported buffer number equals the motor's
        /// BufferNo, so a callback carrying another number leaves the flag set.
        /// </summary>
        internal void ProgramEnd(int bufferNo)
        {
            if (ActivatedMotor.BufferNo == bufferNo)
            {
                IsBufferRunning = false;
            }
        }

        #endregion

        #region Properties

        public bool IsPSensor
        {
            get => bSensor_P;
            set => SetProperty(ref bSensor_P, value);
        }

        public bool IsMSensor
        {
            get => bSensor_M;
            set => SetProperty(ref bSensor_M, value);
        }

        public bool IsHomeSignal
        {
            get => bSensor_H;
            set => SetProperty(ref bSensor_H, value);
        }

        public bool IsSPSensor
        {
            get => isSPSensor;
            set => SetProperty(ref isSPSensor, value);
        }

        public bool IsSNSensor
        {
            get => isSNSensor;
            set => SetProperty(ref isSNSensor, value);
        }

        public bool IsInPos
        {
            get => bInPosition;
            set => SetProperty(ref bInPosition, value);
        }

        public double CurrentPos
        {
            get => dCurrentPos;
            set => SetProperty(ref dCurrentPos, value);
        }

        public double CmdPos
        {
            get => dCmdPos;
            set => SetProperty(ref dCmdPos, value);
        }

        public double Velocity
        {
            get => dVelocity;
            set => SetProperty(ref dVelocity, value);
        }

        /// <summary>
        /// Plain auto-properties with no change notification: the view writes them, and the move
        /// and buffer commands read them when invoked.
        /// </summary>
        public double TargetPos { get; set; }
        public double Speed { get; set; }
        public string Buffer { get; set; }

        public bool? IsInit
        {
            get => isInit;
            set => SetProperty(ref isInit, value);
        }

        public bool IsServoAlarm
        {
            get => bServoAlarm;
            set => SetProperty(ref bServoAlarm, value);
        }

        public double HomeRate
        {
            get => homeRate;
            set => SetProperty(ref homeRate, value);
        }

        public bool IsMoving
        {
            get => isMoving;
            set => SetProperty(ref isMoving, value);
        }

        public bool IsBufferRunning
        {
            get => isBufferRunnning;
            set => SetProperty(ref isBufferRunnning, value);
        }

        public double ACSAcc
        {
            get => aCSAcc;
            set => SetProperty(ref aCSAcc, value);
        }

        public double ACSDec
        {
            get => aCSDec;
            set => SetProperty(ref aCSDec, value);
        }
        public double ACSJerk
        {
            get => aCSJerk;
            set => SetProperty(ref aCSJerk, value);
        }

        private double _JogSpeed;
        public double JogSpeed
        {
            get => _JogSpeed;
            set => SetProperty(ref _JogSpeed, value);
        }

        public string DeviceId { get; }

        private readonly IDeviceManager DeviceManager;

        private readonly DispatcherTimer MonitorTimer;
        private readonly DispatcherTimer CurrentPosUpdateTimer;

        private readonly ACSMotor ActivatedMotor;

        /// <summary>
        /// Status poll interval (300 ms) and position poll interval (100 ms) used by the two
        /// timers.
        /// </summary>
        private static readonly TimeSpan TIMESPAN_NORMAL = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan TIMESPAN_FREQUENT = TimeSpan.FromMilliseconds(100);

        #endregion
    }
}
