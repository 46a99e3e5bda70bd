/*
 * Drives one axis of an ACS controller through a shared ACSDevice, keeping only the target
 * position, target type, jog level and init flags locally. Activation needs the ACSDevice already
 * active and stores the ACSMotorConfig that the limit and speed methods read. A point move is
 * staged by SetTargetPos and the speed setters, then Move checks the absolute target against
 * MoveRange before sending an absolute or incremental command. State queries read the controller's
 * motor-state bit flags on each call, and homing either starts a program buffer or, in simulation,
 * zeroes the position.
 */
using ACS.SPiiPlusNET;
using Aurora.Api;
using Aurora.Api.Devices;
using AuroraMotor;
using PropertyTools.DataAnnotations;
using System;
using System.Collections.Generic;

namespace AuroraACS
{

    public class ACSMotor : AuroraMotorBase
    {
        private readonly Logger Log = new Logger("ACSMotor");

        /// <summary>
        /// Program buffer that Home, HomeStop and RunBuffer start or stop.
        /// </summary>
        public int BufferNo;

        /// <summary>
        /// Axis passed to every library call; DoActivate may shift it in simulation.
        /// </summary>
        public Axis AxisNo;

        private readonly string AxisName;

        /// <summary>
        /// Value last given to SetTargetPos, absolute or an offset per TargetType; Move sends it
        /// unchanged.
        /// </summary>
        private double TargetPosition;

        /// <summary>
        /// Target resolved to an absolute position; Move and IsTargetPosLimit check it against
        /// MoveRange and GetTargetPos returns it.
        /// </summary>
        private double TargetPositionABS;

        private TargetPosType TargetType;

        /// <summary>
        /// Set by Init and IsInitiallized, cleared by DoDeactivate.
        /// </summary>
        public bool IsInit = false;

        private bool IsHomeComplete = false;

        private ACSDevice ACSLibrary;

        private ACSMotorConfig _Config;

        /// <summary>
        /// Level used by Jog(int direction); SetJogSPD changes it.
        /// </summary>
        private eJogSpeed SelectedJogSpeed = eJogSpeed.M;

        public ACSMotor(string deviceId, ACSDevice acs, int bufferNo, int axisNo, string axisName = null) : base(deviceId, -1)
        {
            ACSLibrary = acs;
            BufferNo = bufferNo;
            AxisNo = (Axis)axisNo;
            AxisName = axisName;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            if (IsActivated) return ErrorType.NONE;
            
            // The cast yields null for any other config type; the limit and speed methods read
            // this field later.
            _Config = config as ACSMotorConfig;

            // The config is already stored at this point, but activation fails with -4000000 while
            // the shared controller connection is inactive.
            if (ACSLibrary.IsActivated == false)
            {
                Log.E("ACS Not activated.", "DoActivate");
                return -4000000;
            }

            // In simulation the axis number is shifted by 4 on the first activation only; IsSimul
            // stays set afterwards, so a later activation keeps the shifted axis.
            if (ACSLibrary.IsSimul)
            {
                // 가상 Motor 연결 Simulator용 모터는 4축이 있다고 가정합니다.
                if (!IsSimul) AxisNo = AxisNo + 4;
                IsSimul = ACSLibrary.IsSimul;

                // The servo is enabled here only in simulation; on hardware Init or ServoOn
                // enables it.
                ServoOn(true);
            }

            return ErrorType.NONE;
        }

        protected override int DoDeactivate()
        {
            // Flags are cleared only when both this axis and the controller connection are active;
            // otherwise nothing changes.
            if (!IsActivated) return ErrorType.NONE;

            if (!ACSLibrary.IsActivated) { return ErrorType.NONE; }

            IsInit = false;
            IsHomeComplete = false;

            return ErrorType.NONE;
        }

        public override int ClearAlarm()
        {
            ACSLibrary.ClearAlam(AxisNo);

            return ErrorType.NONE;
        }

        /// <summary>
        /// An alarm is either a nonzero motor alarm code or any safety fault other than ACSC_NONE.
        /// </summary>
        public override bool IsAlarm()
        {
            int AlarmCode = ACSLibrary.GetMotorAlarmCode(AxisNo);
            SafetyControlMasks FaultCode = ACSLibrary.GetFault(AxisNo);

            if (AlarmCode == 0 && FaultCode == SafetyControlMasks.ACSC_NONE)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Describes only the motor alarm code, so a safety fault alone makes IsAlarm true but
        /// leaves this list empty; an inactive axis also gives an empty list.
        /// </summary>
        public override IList<string> GetAlarm()
        {
            List<string> retMsg = new List<string>();

            if (!IsActivated)
            {
                return retMsg;
            }

            int iAlarmCode = ACSLibrary.GetMotorAlarmCode(AxisNo);

            if (iAlarmCode == 0)
            {
                return retMsg;
            }

            retMsg.Add(ACSLibrary.GetMotorAlarmDesc(iAlarmCode));

            return retMsg;
        }

        public override double GetActualPos() => ACSLibrary.ReadMotorPosition(AxisNo);

        public double GetReferencePosition() => ACSLibrary.ReadRPosition(AxisNo);

        /// <summary>
        /// Returns true, out of limit, when no config is stored or the axis is inactive.
        /// </summary>
        public override bool IsTargetPosLimit()
        {
            if (_Config is null) return true;

            if (!IsActivated) return true;

            return (TargetPositionABS < _Config.MoveRange.Min) || (TargetPositionABS > _Config.MoveRange.Max);
        }

        /// <summary>
        /// Null when no config is stored or the axis is inactive.
        /// </summary>
        public override Range2<double> GetPosLimit()
        {
            if (_Config is null) return null;
            if (!IsActivated) return null;
            return new Range2<double>(_Config.MoveRange.Min, _Config.MoveRange.Max);
        }

        public override double GetTargetPos() => TargetPositionABS;

        /// <summary>
        /// A negative reading is reported as 0; other values pass through uint, dropping the
        /// fraction, so 12.7 becomes 12.
        /// </summary>
        public override double GetActualVel()
        {
            double val = ACSLibrary.GetVelocity(AxisNo);
            if (val < 0) return 0; // ACS 자체 Error

            return (uint)val;
        }

        public double GetFeedbackVelocity() => ACSLibrary.GetFeedbackVelocity(AxisNo);

        public override Range<double> GetVelLimit() => new Range<double>(_Config.VelocityRange.Min, _Config.VelocityRange.Max);

        /// <summary>
        /// In simulation homing is only zeroing the position. On hardware it starts the axis
        /// program buffer with no label or end callback and returns as soon as RunBuffer answers;
        /// completion is not awaited here.
        /// </summary>
        public override int Home()
        {
            if (ACSLibrary.IsSimul)
            {
                ACSLibrary.SetZeroPosition(AxisNo);

                IsHomeComplete = true;

                return ErrorType.NONE;
            }

            if (!ACSLibrary.RunBuffer((ProgramBuffer)BufferNo, "", null))
            {
                Log.E("Motor initiallize fail : " + DeviceId, "Home");
                return -1000000;
            }
            return ErrorType.NONE;
        }

        public int HomeStop()
        {
            ACSLibrary.StopBuffer((ProgramBuffer)BufferNo);

            Log.E("Motor initiallize Stop : " + DeviceId, "HomeStop");
            return ErrorType.NONE;
        }

        /// <summary>
        /// Enables the servo if the enable bit is clear; only in simulation does it also home. On
        /// hardware IsInit is later replaced by the controller value that IsInitiallized reads.
        /// </summary>
        public int Init()
        {
            if (!IsServoOn())
            {
                if (ServoOn(true) != ErrorType.NONE)
                {
                    Log.E("ServoOn Error : " + DeviceId, "Init");
                    return -1000000;
                }
            }

            if (ACSLibrary.IsSimul)
            {
                if (Home() != ErrorType.NONE)
                {
                    return -1000000;
                }
            }

            IsInit = true;

            return ErrorType.NONE;
        }


        public override bool IsHomeCompleted()
        {
            if (ACSLibrary.IsSimul)
            {
                return true;
            }

            return true;
        }

        /// <summary>
        /// On hardware reads the integer variable "initComp_" followed by AxisName, treats exactly
        /// 1 as initialized and caches the answer in IsInit; simulation returns the flag Init set.
        /// </summary>
        public bool IsInitiallized()
        {
            if (ACSLibrary.IsSimul)
            {
                return IsInit;
            }

            string name = "initComp_" + AxisName;
            IsInit = (ACSLibrary.ReadVariableInt(name) == 1);
            return IsInit;
        }

        /// <summary>
        /// Only the move bit of the state flags decides; other set bits are ignored.
        /// </summary>
        public override bool IsMoving()
        {
            MotorStates state = ACSLibrary.GetMotorState(AxisNo);

            if ((state & MotorStates.ACSC_MST_MOVE) != 0)
            {
                return true;
            }

            return false;
        }

        public override bool IsServoOn()
        {

            MotorStates state = ACSLibrary.GetMotorState(AxisNo);

            if ((state & MotorStates.ACSC_MST_ENABLE) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// L, M and H map to the configured jog speeds, 100, 300 and 500 by default; any other
        /// level gets the low speed.
        /// </summary>
        public double GetJogSpeed(Speed speed)
        {
            switch (speed)
            {
                case Speed.L:
                    return _Config.LowJogSpeed;
                case Speed.M:
                    return _Config.MidJogSpeed;
                case Speed.H:
                    return _Config.HighJogSpeed;
            }

            return _Config.LowJogSpeed;
        }

        /// <summary>
        /// 최대, 최소 Soft Limit 값으로 속도 이동
        /// </summary>
        /// <param name="dir">방향</param>
        /// <param name="speed">속도</param>
        public int MoveToSWLimit(JogDirection dir, Speed speed)
        {
            double val = double.NaN;

            // In simulation the target is the MoveRange bound in the jog direction; on hardware it
            // is the controller soft limit for that direction.
            if (IsSimul)
                val = dir == JogDirection.plus ? _Config.MoveRange.Max : _Config.MoveRange.Min;
            else
            {
                val = ACSLibrary.GetMotorSoftLimit(AxisNo, dir == JogDirection.plus);

                // NaN means the limit could not be read; this returns a failure without moving.
                if (double.IsNaN(val))  //<--- double.NaN이면, ACS로 부터 SoftLimit을 못 읽어왔다는 뜻.
                    return -1000000;
            }

            // Speed.M with default config stages velocity 300, acceleration and deceleration 1000,
            // and jerk 10000.
            SetTargetPos(val, TargetPosType.ABS);

            SetVelocityImm(GetJogSpeed(speed));

            SetAccelerationImm(GetAcceleration(speed));

            SetDecelerationImm(GetAcceleration(speed));

            SetJerkImm(GetJerk(speed));

            // Move still checks MoveRange, so a controller soft limit beyond that range is refused
            // with -1.
            return Move();
        }

        /// <summary>
        /// Direction is a sign multiplier: -1 with velocity 200 jogs at -200.
        /// </summary>
        public override int Jog(int direction, double velocity) => ACSLibrary.Jog(AxisNo, velocity * direction);

        public int Jog(JogDirection dir, Speed speed) => Jog((int)dir, GetJogSpeed(speed));

        /// <summary>
        /// M and any level other than L or H use the mid jog speed.
        /// </summary>
        public override int Jog(int direction)
        {
            double vel = _Config.MidJogSpeed;

            if (SelectedJogSpeed == eJogSpeed.L)
            {
                vel = _Config.LowJogSpeed;
            }
            else if (SelectedJogSpeed == eJogSpeed.H)
            {
                vel = _Config.HighJogSpeed;
            }

            return ACSLibrary.Jog(AxisNo, vel * direction);
        }

        /// <summary>
        /// Returns the result of Move.
        /// </summary>
        public override int JogIncrement(double increment, double velocity)
        {
            // Actual position 10 with increment 2.5 stages an absolute target of 12.5.
            SetTargetSPD(velocity);
            SetTargetPos(GetActualPos() + increment, TargetPosType.ABS);
            return Move();
        }

        public override int Move()
        {
            // The absolute target was resolved when SetTargetPos ran: with MoveRange 0..100, an
            // offset of 30 from 80 gave 110 and is refused with -1 before any command is sent.
            if (TargetPositionABS < _Config.MoveRange.Min)
            {
                Log.E($"Limit Over Error : Requested[{TargetPositionABS}] < - Limit[{_Config.MoveRange.Min}]", "Move");
                return -1;
            }
            else if (TargetPositionABS > _Config.MoveRange.Max)
            {
                Log.E($"Limit Over Error : Requested[{TargetPositionABS}] > - Limit[{_Config.MoveRange.Max}]", "Move");
                return -1;
            }

            // Absolute targets go to MoveABS, offsets to MoveINC; the library code is returned as
            // is.
            if (TargetType == TargetPosType.ABS)
            {
                return ACSLibrary.MoveABS(AxisNo, TargetPosition);
            }
            else
            {
                return ACSLibrary.MoveINC(AxisNo, TargetPosition);
            }
        }

        /// <summary>
        /// Sets speed, then moves to the target already staged by SetTargetPos.
        /// </summary>
        public int DoMove(int velocity)
        {
            SetTargetSPD(velocity);

            return Move();
        }

        /// <summary>
        /// Always returns NONE; IsServoOn reads the enable state back.
        /// </summary>
        public override int ServoOn(bool onOff)
        {
            ACSLibrary.SetMotorEnable(AxisNo, onOff);

            return ErrorType.NONE;
        }

        /// <summary>
        /// An offset is added to the actual position read now, so Move later checks this snapshot
        /// even if the axis has moved since.
        /// </summary>
        public override int SetTargetPos(double targetPos, TargetPosType type = TargetPosType.ABS)
        {
            this.TargetType = type;
            this.TargetPosition = targetPos;

            if (this.TargetType == TargetPosType.ABS)
            {
                this.TargetPositionABS = this.TargetPosition;
            }
            else
            {
                this.TargetPositionABS = GetActualPos() + this.TargetPosition;
            }

            return ErrorType.NONE;
        }

        /// <summary>
        /// A library failure maps to -3000000, the code the other speed, acceleration and
        /// deceleration setters also use.
        /// </summary>
        public override int SetTargetSPD(double tarVel)
        {
            if (ACSLibrary.SetVelocity(AxisNo, tarVel))
            {
                return ErrorType.NONE;
            }
            return -3000000;
        }

        /// <summary>
        /// Read back from the controller, not the value last set here.
        /// </summary>
        public override double GetTargetSPD() => ACSLibrary.GetVelocity(AxisNo);

        /// <summary>
        /// Only stores the level; nothing is sent until Jog(int direction).
        /// </summary>
        public override int SetJogSPD(eJogSpeed jogSPD)
        {
            SelectedJogSpeed = jogSPD;

            return ErrorType.NONE;
        }

        public int SetVelocityImm(double velocity)
        {
            if (ACSLibrary.SetVelocityImm(AxisNo, velocity))
            {
                return ErrorType.NONE;
            }
            return -3000000;
        }

        /// <summary>
        /// Unlike GetJogSpeed, an unlisted level falls back to 100 rather than the low setting.
        /// </summary>
        public int SetMoveVelocityImm(Speed speed)
        {
            double vel = 100;

            switch (speed)
            {
                case Speed.L:
                    vel = _Config.LowMoveSpeed;
                    break;
                case Speed.M:
                    vel = _Config.MidMoveSpeed;
                    break;
                case Speed.H:
                    vel = _Config.HighMoveSpeed;
                    break;
            }

            return SetVelocityImm(vel);
        }

        public int SetAccelerationImm(double accel)
        {
            if (ACSLibrary.SetAccelerationImm(AxisNo, accel))
            {
                return ErrorType.NONE;
            }
            return -3000000;
        }

        public int AccelerationImm(Speed speed) => SetAccelerationImm(GetAcceleration(speed));

        public int SetAcceleration(double accel)
        {
            if (ACSLibrary.setAcceleration(AxisNo, accel))
            {
                return ErrorType.NONE;
            }
            return -3000000;
        }

        public double GetAcceleration() => ACSLibrary.GetAcceleration(AxisNo);

        public int SetDeceleration(double decel)
        {
            if (ACSLibrary.SetDeceleration(AxisNo, decel))
            {
                return ErrorType.NONE;
            }

            return -3000000;
        }

        public double GetDeceleration() => ACSLibrary.GetDeceleration(AxisNo);

        public int SetDecelerationImm(double decel)
        {
            if (ACSLibrary.SetDecelerationImm(AxisNo, decel))
            {
                return ErrorType.NONE;
            }

            return -3000000;
        }

        /// <summary>
        /// MoveToSWLimit and DecelerationImm use this value for deceleration too; unlisted levels
        /// get the low value.
        /// </summary>
        public double GetAcceleration(Speed speed)
        {
            switch (speed)
            {
                case Speed.L:
                    return _Config.LowMoveAcc;
                case Speed.M:
                    return _Config.MidMoveAcc;
                case Speed.H:
                    return _Config.HighMoveAcc;
            }

            return _Config.LowMoveAcc;
        }

        public int DecelerationImm(Speed speed) => SetDecelerationImm(GetAcceleration(speed));

        public double GetKillDeceleration() => ACSLibrary.GetKillDeceleration(AxisNo);

        /// <summary>
        /// Jerk is ten times the level's move acceleration: LowMoveAcc 1000 gives 10000.
        /// </summary>
        public double GetJerk(Speed speed)
        {
            switch (speed)
            {
                case Speed.L:
                    return _Config.LowMoveAcc * 10;
                case Speed.M:
                    return _Config.MidMoveAcc * 10;
                case Speed.H:
                    return _Config.HighMoveAcc * 10;
            }

            return _Config.LowMoveAcc * 10;
        }

        public bool SetJerkImm(double dVel)
        {
            // Returns false without calling the library while the axis is inactive.
            if (!IsActivated) return false;

            return ACSLibrary.SetJerkImm(this.AxisNo, dVel);
        }

        public bool JerkImm(Speed speed) => SetJerkImm(GetJerk(speed));

        public double GetJerk() => ACSLibrary.GetJerk(AxisNo);

        /// <summary>
        /// Stop and StopJog issue the same halt; EmergencyStop kills instead, and DoStopAll halts
        /// every axis.
        /// </summary>
        public override int Stop()
        {
            ACSLibrary.SetHalt(AxisNo);

            return ErrorType.NONE;
        }

        public override int StopJog()
        {
            ACSLibrary.SetHalt(AxisNo);

            return ErrorType.NONE;
        }

        public int DoStopAll()
        {
            ACSLibrary.SetHaltAll();

            return ErrorType.NONE;
        }

        public int EmergencyStop()
        {
            ACSLibrary.SetKill(AxisNo);

            return ErrorType.NONE;
        }

        /// <summary>
        /// Drive Inposition 확인
        /// </summary>
        /// <returns>true : 이상 없음, false : 이상</returns>
        public virtual bool ReadInposition()
        {
            // Uses the in-position bit of the motor state flags, while IsInpos asks the library's
            // ReadInposition.
            MotorStates state = ACSLibrary.GetMotorState(AxisNo);

            if ((state & MotorStates.ACSC_MST_INPOS) != 0)
            {
                return true;
            }

            return false;
        }

        public bool IsAccelerating()
        {
            MotorStates state = ACSLibrary.GetMotorState(AxisNo);

            if ((state & MotorStates.ACSC_MST_ACC) != 0)
            {
                return true;
            }

            return false;
        }

        public bool IsHPLimit() => ACSLibrary.IsHPLimit(AxisNo);

        public bool IsHNLimit() => ACSLibrary.IsHNLimit(AxisNo);

        public bool IsSPLimit() => ACSLibrary.IsSPLimit(AxisNo);

        public bool IsSNLimit() => ACSLibrary.IsSNLimit(AxisNo);

        public void RunBuffer(string label, Action<int> programEnd)
        {
            // Starts this axis's program buffer at label and passes programEnd to the library
            // unchanged.
            ACSLibrary.RunBuffer((ProgramBuffer)BufferNo, label, programEnd);
        }

        /// <summary>
        /// ACS 의 trajectoryComplete 상태를 얻습니다. (제어기의 Inposition)
        /// </summary>
        /// <returns></returns>
        public override bool IsInpos()
        {
            return ACSLibrary.ReadInposition(AxisNo);
        }

        public double GetCurrentOverload() => ACSLibrary.GetAxisCurrentOverload(AxisNo);

        /// <summary>
        /// Simulation always reports reached. Otherwise the position must be within 0.1 and IsInpos
        /// true: target 50 passes at 50.05 and fails at 50.2.
        /// </summary>
        public bool IsReachedTargetPosition(double targetPosition)
        {
            if (Aurora.ApplicationExt.IsSimulation)
            {
                return true;
            }

            if (!IsActivated)
            {
                return false;
            }

            if ((Math.Abs(GetActualPos() - targetPosition) < 0.1) && IsInpos())
                return true;

            return false;
        }
    }
}
