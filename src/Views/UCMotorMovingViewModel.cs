/*
 * Backs a manual motion panel for one ACS controller and up to four axes, X, Y, T and Z. The
 * constructor resolves the controller and the motors from a device manager, wires the commands,
 * and starts a 100 ms timer that copies actual positions into bindable properties. It also listens
 * for controller activation events so the activation flag can be re-announced. The Down methods
 * start motion and the matching Up methods stop it. Both read the MoveType string, set by a
 * command, to choose an absolute move, a relative move or a jog, so the mode in force at the time
 * of each call decides what happens.
 */
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;
using Aurora.Api.Manager;
using Aurora.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuroraACS.Views
{
    public class UCMotorMovingViewModel : NotifyPropertyChangedBase
    {
        private double posX;
        public double PosX { get => posX; set => SetProperty(ref posX, value); }

        private double posY;
        public double PosY { get => posY; set => SetProperty(ref posY, value); }

        private double posZ;
        public double PosZ { get => posZ; set => SetProperty(ref posZ, value); }

        private double posT;
        public double PosT { get => posT; set => SetProperty(ref posT, value); }

        /// <summary>
        /// Receives MotorZ's actual position on each monitor tick.
        /// </summary>
        private double posZ2;
        public double PosZ2 { get => posZ2; set => SetProperty(ref posZ2, value); }
        /// <summary>
        /// Review coordinates are a stored snapshot of PosX and PosY taken by CMD_SetReview and
        /// zeroed by CMD_ResetReview. They do not follow later motion.
        /// </summary>
        private double posReviewX = 0;
        public double PosReviewX { get => posReviewX; set => SetProperty(ref posReviewX, value); }
        private double posReviewY = 0;
        public double PosReviewY { get => posReviewY; set => SetProperty(ref posReviewY, value); }

        private int encX = 0;
        public int EncX { get => encX; set => SetProperty(ref encX, value); }

        private int encY = 0;
        public int EncY { get => encY; set => SetProperty(ref encY, value); }

        private int maskingInfo = 0;
        public int MaskingInfo { get => maskingInfo; set => SetProperty(ref maskingInfo, value); }




        public ICommand CMD_MoveTypeChanged { get; }
        public ICommand CMD_SpeedChanged { get; }
        public ICommand CMD_Stop_All { get; }
        public ICommand CMD_MoveCameraFocus { get; }
        public ICommand CMD_MoveLaserFocus { get; }
        public ICommand CMD_ResetReview { get; }
        public ICommand CMD_SetReview { get; }
        public ICommand CMD_MoveToCamera { get; }
        public ICommand CMD_MoveToScanner1 { get; }
        public ICommand CMD_MoveToUnloadPos { get; }


        /// <summary>
        /// Created without an explicit dispatcher, so it ticks on the thread that built this view
        /// model and OnMonitoring can set bound properties directly.
        /// </summary>
        DispatcherTimer MonitorTimer;

        /// <summary>
        /// Each motor stays null when no ID in motorIDs contains its axis letter, or when the
        /// device found is not an ACSMotor.
        /// </summary>
        private ACSMotor MotorX;
        private ACSMotor MotorY;
        private ACSMotor MotorZ;
        private ACSMotor MotorT;

        private ACSDevice ACS;

        /// <summary>
        /// Read live from the device on every access. The constructor's event subscription raises
        /// the change notification so bindings re-read it when the controller is activated or
        /// deactivated.
        /// </summary>
        public bool ACSIsActivated => ACS.IsActivated;


        /// <summary>
        /// Mode for the Down and Up methods: "ABS", "INC" or "JOG". Any other value, including null
        /// from the command, matches no branch, so Down calls start nothing and Up calls stop
        /// nothing.
        /// </summary>
        string MoveType = "ABS";
        /// <summary>
        /// Replaced by CMD_SpeedChanged. It starts at "M".
        /// </summary>
        string Speed = "M";

        public UCMotorMovingViewModel(IDeviceManager dManager, IEventObservable eventObservable, string acsId, List<string> motorIDs)
        {
            // The as-cast leaves ACS null if the device returned is not an ACSDevice.
            ACS = dManager[acsId] as ACSDevice;
            // Each axis takes the first ID, in list order, that contains its letter as a
            // case-sensitive substring. For example, the list ["AxisX", "AxisY"] gives MotorX from
            // "AxisX" and MotorY from "AxisY". An axis with no match keeps a null motor, which the
            // move, stop and monitor code checks before use.
            if(motorIDs.FirstOrDefault(x => x.Contains("X")) != null)
            {
                MotorX = dManager[motorIDs.FirstOrDefault(x => x.Contains("X"))] as ACSMotor;
            }
            if (motorIDs.FirstOrDefault(x => x.Contains("Y")) != null)
            {
                MotorY = dManager[motorIDs.FirstOrDefault(x => x.Contains("Y"))] as ACSMotor;
            }
            if (motorIDs.FirstOrDefault(x => x.Contains("T")) != null)
            {
                MotorT = dManager[motorIDs.FirstOrDefault(x => x.Contains("T"))] as ACSMotor;
            }
            if (motorIDs.FirstOrDefault(x => x.Contains("Z")) != null)
            {
                MotorZ = dManager[motorIDs.FirstOrDefault(x => x.Contains("Z"))] as ACSMotor;
            }

            CMD_MoveTypeChanged = new DelegateCommand(OnMoveTypeChanged);
            CMD_SpeedChanged = new DelegateCommand(OnSpeedChanged);
            CMD_Stop_All = new DelegateCommand(StopAll);
            CMD_ResetReview = new DelegateCommand(ResetReviewPos);
            CMD_SetReview = new DelegateCommand(SetReviewPos);

            // Polling starts at once. StopMonitoring and StartMonitoring let the owner pause and
            // resume it.
            MonitorTimer = new DispatcherTimer ();
            MonitorTimer.Tick += OnMonitoring;
            MonitorTimer.Interval = TimeSpan.FromMilliseconds(100);
            StartMonitoring();


            // Activation and deactivation events are merged and kept only when their Param, read
            // as a string, equals this controller's DeviceId. ObserveOnDispatcher runs the handler
            // on the dispatcher current on the constructing thread, so the notification reaches
            // bindings on the UI thread.
            eventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED")
            .Merge(eventObservable.AsObservable("AURORA_SYS_DEVICE_DEACTIVATED"))
            .Where(x => x.Param as string == ACS?.DeviceId)
            .ObserveOnDispatcher()
            .Subscribe(x => OnACSActiveChanged());

        }
        private void OnACSActiveChanged()
        {
            NotifyPropertyChanged("ACSIsActivated");
        }

        /// <summary>
        /// Only activated motors are read. An inactive or missing axis keeps its last shown
        /// position rather than being cleared.
        /// </summary>
        private void OnMonitoring(object sender, EventArgs e)
        {
            if(MotorX?.IsActivated == true) PosX = MotorX.GetActualPos();
            if(MotorY?.IsActivated == true) PosY = MotorY.GetActualPos();
            if(MotorT?.IsActivated == true) PosT = MotorT.GetActualPos();
            if(MotorZ?.IsActivated == true) PosZ2 = MotorZ.GetActualPos();
        }
        public void StopMonitoring()
        {
            MonitorTimer.Stop();
        }
        public void StartMonitoring()
        {
            MonitorTimer.Start();
        }
        /// <summary>
        /// Copies the last polled values, so the snapshot can lag the real position by up to one
        /// 100 ms tick.
        /// </summary>
        private void SetReviewPos(object obj)
        {
            PosReviewX = PosX;
            PosReviewY = PosY;
        }
        private void ResetReviewPos(object obj)
        {
            PosReviewX = 0;
            PosReviewY = 0;
        }
        /// <summary>
        /// Up methods stop the axis only in JOG mode. ABS and INC moves started by a Down method
        /// keep running to their target.
        /// </summary>
        internal void MoveZNegativeUp()
        {
            if (MoveType == "JOG")
            {
                MotorZ?.Stop();
            }
        }
        internal void MoveZPositiveUp()
        {
            if (MoveType == "JOG")
            {
                MotorZ?.Stop();
            }
        }
        internal void MoveYNegativeUp()
        {
            if (MoveType == "JOG")
            {
                MotorY?.Stop();
            }
        }
        internal void MoveYPositiveUp()
        {
            if (MoveType == "JOG")
            {
                MotorY?.Stop();
            }
        }
        internal void MoveXNegativeUp()
        {
            if (MoveType == "JOG")
            {
                MotorX?.Stop();
            }
        }
        internal void MoveXPositiveUp()
        {
            if (MoveType == "JOG")
            {
                MotorX?.Stop();
            }
        }

        /// <summary>
        /// Same rule for the T axis: only a jog is stopped.
        /// </summary>
        internal void MoveTPositiveUp()
        {
            if (MoveType == "JOG")
            {
                MotorT?.Stop();
            }
        }
        internal void MoveTNegativeUp()
        {
            if (MoveType == "JOG")
            {
                MotorT?.Stop();
            }
        }
        /// <summary>
        /// For the negative direction, ABS moves to targetPos exactly as the positive method does.
        /// INC negates the distance, so 5 becomes a step of -5. JOG first sets targetPos as an
        /// absolute target and then jogs with direction -1.
        /// </summary>
        internal void MoveTNegativeDown(double targetPos)
        {
            if (MotorT == null) return;

            if (MoveType == "ABS")
            {
                MotorT.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorT.Move();
            }
            else if (MoveType == "INC")
            {
                MotorT.SetTargetPos(targetPos * -1, TargetPosType.INC);
                MotorT.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorT.SetTargetPos(targetPos, TargetPosType.ABS);
                // JogDirection.minus casts to -1, and Jog receives that sign as an int.
                MotorT.Jog((int)JogDirection.minus);
            }
        }

        /// <summary>
        /// Positive counterpart: targetPos is passed unchanged in all three modes, and the jog
        /// direction is +1.
        /// </summary>
        internal void MoveTPositiveDown(double targetPos)
        {
            if (MotorT == null) return;

            if (MoveType == "ABS")
            {
                MotorT.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorT.Move();
            }
            else if (MoveType == "INC")
            {
                MotorT.SetTargetPos(targetPos, TargetPosType.INC);
                MotorT.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorT.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorT.Jog((int)JogDirection.plus);
            }
        }

        /// <summary>
        /// Same mode rules as MoveTNegativeDown, applied to the Z axis. In INC mode a value of 2
        /// becomes a step of -2.
        /// </summary>
        internal void MoveZNegativeDown(double targetPos)
        {
            if (MotorZ == null) return;
            if (MoveType == "ABS")
            {
                MotorZ.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorZ.Move();
            }
            else if (MoveType == "INC")
            {
                MotorZ.SetTargetPos(targetPos * -1, TargetPosType.INC);
                MotorZ.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorZ.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorZ.Jog((int)JogDirection.minus);
            }
        }


        /// <summary>
        /// Same mode rules as MoveTPositiveDown, applied to the Z axis.
        /// </summary>
        internal void MoveZPositiveDown(double targetPos)
        {
            if (MotorZ == null) return;
            if (MoveType == "ABS")
            {
                MotorZ.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorZ.Move();
            }
            else if (MoveType == "INC")
            {
                MotorZ.SetTargetPos(targetPos, TargetPosType.INC);
                MotorZ.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorZ.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorZ.Jog((int)JogDirection.plus);
            }
        }
        /// <summary>
        /// Y axis, negative direction: only INC mode negates targetPos.
        /// </summary>
        internal void MoveYNegativeDown(double targetPos)
        {
            if (MotorY == null) return;
            if (MoveType == "ABS")
            {
                MotorY.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorY.Move();
            }
            else if (MoveType == "INC")
            {
                MotorY.SetTargetPos(targetPos * -1, TargetPosType.INC);
                MotorY.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorY.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorY.Jog((int)JogDirection.minus);
            }
        }
        /// <summary>
        /// Y axis, positive direction: targetPos is used as given in every mode.
        /// </summary>
        internal void MoveYPositiveDown(double targetPos)
        {
            if (MotorY == null) return;
            if (MoveType == "ABS")
            {
                MotorY.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorY.Move();
            }
            else if (MoveType == "INC")
            {
                MotorY.SetTargetPos(targetPos, TargetPosType.INC);
                MotorY.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorY.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorY.Jog((int)JogDirection.plus);
            }
        }
        /// <summary>
        /// X axis, negative direction: only INC mode negates targetPos.
        /// </summary>
        internal void MoveXNegativeDown(double targetPos)
        {
            if (MotorX == null) return;
            if (MoveType == "ABS")
            {
                MotorX.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorX.Move();
            }
            else if (MoveType == "INC")
            {
                MotorX.SetTargetPos(targetPos * -1, TargetPosType.INC);
                MotorX.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorX.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorX.Jog((int)JogDirection.minus);
            }
        }
        /// <summary>
        /// X axis, positive direction: targetPos is used as given in every mode.
        /// </summary>
        internal void MoveXPositiveDown(double targetPos)
        {
            if (MotorX == null) return;
            if (MoveType == "ABS")
            {
                MotorX.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorX.Move();
            }
            else if (MoveType == "INC")
            {
                MotorX.SetTargetPos(targetPos, TargetPosType.INC);
                MotorX.Move();
            }
            else if (MoveType == "JOG")
            {
                MotorX.SetTargetPos(targetPos, TargetPosType.ABS);
                MotorX.Jog((int)JogDirection.plus);
            }
        }
        /// <summary>
        /// Sends the controller-wide SetHaltAll request only while the controller reports
        /// activated. Otherwise the command does nothing, and the individual motors are not
        /// touched.
        /// </summary>
        private void StopAll(object obj)
        {
            if (ACS.IsActivated)
                ACS.SetHaltAll();
        }
        /// <summary>
        /// The command parameter must be a string. Any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        private void OnSpeedChanged(object obj)
        {
            Speed = (string)obj;
        }
        /// <summary>
        /// The new mode takes effect on the next Down or Up call. A non-string parameter makes the
        /// cast throw.
        /// </summary>
        private void OnMoveTypeChanged(object obj)
        {
            MoveType = (string)obj;
        }

        private static readonly Logger LOG = new Logger("ACSMotor");
    }
}
