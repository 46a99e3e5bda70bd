using Aurora.Api;
using Aurora.Api.Devices;
using System;
using System.Diagnostics;
using System.Threading;
using AuroraACS;
using static ACS.SPiiPlusNET.SafetyControlMasks;
using ACS.SPiiPlusNET;

namespace AuroraACS
{
    /// <summary>
    /// ACS관련 처리를 담당하는 class
    /// </summary>
    public class ACSDevice : Device
    {
        /// <summary>
        /// Sizes the buffer run-status array and bounds both event bit searches, so bit positions 0
        /// to 63 are the only ones ever matched.
        /// </summary>
        private const Int32 BUFFER_MAX_NUM     = 64;

        private const string COMMAND_GETAXISCOUNT = "?SYSINFO(13)";     // called to get a number of axes
         
        protected readonly Api    _ACS;          // ACS.SPiiPlusNET.dll의 Api 변수
        protected ACSDeviceConfig _Config;

        private readonly bool _IsSimulBySetting;
        protected bool[] BufferRunStatusArr;

        public bool IsConnected => _ACS.IsConnected;


        protected readonly Logger Log = new Logger("ACS");

        private int m_nTotalAxis = 0;
        private Axis[] m_arrAxisList = null;

        //cts
        private CancellationTokenSource _cts;

        /// <summary>
        /// ACS와 연결할 ACSDevice 객체를 생성한다
        /// </summary>
        /// <param name="isSimulation">ACS 모의실행 여부</param>
        /// <param name="useTerminateUMD">기존 ACS 연결 종료 여부</param>
        public ACSDevice(bool isSimulation, bool useTerminateUMD = false)
        {
            Type = DeviceType.None;
            _IsSimulBySetting = isSimulation;                           // 생성시점에서 Simuation 여부 확인

            _ACS = new Api();                                           // create a communication object
            // Handlers are attached before any connection exists. Program-end events arrive only
            // after SetEventProgramEnd enables them.
            _ACS.PHYSICALMOTIONEND += new Api.AxisEventHandler(_ACS_PHYSICALMOTIONEND);     //Physical motion end 이벤트 핸들러
            _ACS.PROGRAMEND += new Api.BufferEventHandler(_ACS_PROGRAMEND);                 //Program end 이벤트 핸들러

           // ACS Connect 전에 UMD_Connection Instance를 강제 종료시킨다.
            if (useTerminateUMD) {                                      
                TerminateUMD_Connection();
            }
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            // Calling this again while activated returns 0 without reopening the connection.
            if (IsActivated) return ErrorType.NONE;

            _Config = config as ACSDeviceConfig;
            // Simulation is on if either the config or the constructor argument asks for it.
            IsSimul = _Config.IsSimul || _IsSimulBySetting;

            var connConfig = config.ConnConfig as SocketConnConfig;

            try
            {
                if (IsSimul)        // 시뮬레이션 모드 활성화
                {
                    // Simulator mode ignores the socket address entirely.
                    _ACS.OpenCommSimulator();
                }
                else
                {
                    _ACS.OpenCommEthernetTCP(connConfig.Address.IpAddress, connConfig.Address.PortNumber);
                }
            }
            catch (Exception ex) {
                Log.E($"ACS Open Fail. Error : {ex.Message}");
                return -4000000;
            }

            // An empty reply to the axis-count query is treated as a failed open, and the
            // connection opened above is closed again.
            string str = _ACS.Transaction(COMMAND_GETAXISCOUNT);        // command to get a number of axes
            if (str == "") {
                Log.E("ACS Open fail");
                _ACS.CloseComm();
                return -4000000;
            }

            //  ACS 연결시점에 축 갯수 가져오기
            m_nTotalAxis = Convert.ToInt32(str.Trim());
            BufferRunStatusArr = new bool[BUFFER_MAX_NUM];
            // One slot more than the axis count, because the last slot holds the ACSC_NONE
            // terminator that HaltM uses as the end of the list. For example, 4 axes give { 0, 1,
            // 2, 3, ACSC_NONE }.
            m_arrAxisList = new Axis[m_nTotalAxis + 1];
            for (int a = 0; a < m_nTotalAxis; a++)
                m_arrAxisList[a] = (Axis)a;
            // Must stay the last element; SetHaltAll passes the whole array to HaltM, which reads
            // axes up to this terminator.
            m_arrAxisList[m_nTotalAxis] = Axis.ACSC_NONE;               //  -1
            Log.I($"ACS Axis Count:{m_nTotalAxis}.");

            SetEventProgramEnd(true);

            return ErrorType.NONE;
        }

        protected override int DoDeactivate()
        {
            if (!IsActivated) return ErrorType.NONE;

            SetEventProgramEnd(false);

            try
            {
                // In simulation the communication is not closed; only Ethernet connections are
                // closed here.
                if (IsSimul) { }
                else
                {
                    _ACS.CloseComm();
                }
            }
            catch(ACSException ex)
            {
                Log.E($"{ex.Message}");
                return -1000000;
            }
            catch(Exception ex)
            {
                Log.E($"{ex.Message}");
                return -4000000;
            }
            return ErrorType.NONE;
        }

        /// <summary>
        /// ACS.Framework.exe를 제외한 나머지 ACS 연결을 모두 종료한다.
        /// </summary>
        private void TerminateUMD_Connection()
        {
            try
            {
                String strAppName = "ACS.Framework.exe";
                ACSC_CONNECTION_DESC[] ACSC_CONNECTION_DESC_Array = _ACS.GetConnectionsList();

                for (Int32 i = 0; i < ACSC_CONNECTION_DESC_Array.Length; i++)
                {
                    // Terminates every connection whose application name differs from strAppName,
                    // including other programs using the controller. This runs in the constructor,
                    // before this object connects.
                    if( strAppName.CompareTo(ACSC_CONNECTION_DESC_Array[i].Application) != 0 )
                        _ACS.TerminateConnection(ACSC_CONNECTION_DESC_Array[i]);    // 실제 Application 중지코드
                }
            }
            catch (Exception ee)
            {
                // Failures are only written to the debug output; construction continues.
                System.Diagnostics.Debug.WriteLine($"{ee.ToString()}");
            }
        }

        private void SetEventMotionEnd()
        {
            _ACS.EnableEvent(Interrupts.ACSC_INTR_PHYSICAL_MOTION_END);
            Log.I("PHYSICAL_MOTION_END event enabled");
        }

        private void SetEventProgramEnd(bool isSet)
        {
            if(isSet)
            {
                _ACS.EnableEvent(Interrupts.ACSC_INTR_PROGRAM_END);
                Log.I("PROGRAM_END event enabled");
            }
            else
            {
                _ACS.DisableEvent(Interrupts.ACSC_INTR_PROGRAM_END);
                Log.I("PROGRAM_END event disabled");
            }
        }

        private void _ACS_PHYSICALMOTIONEND(AxisMasks axis)
        {
            Int32 nData    = 1;
            Int32 Axis_No    = 0;

            // Finds the bit position of a single-bit axis mask by doubling nData each pass. For
            // example, mask 8 matches on the fourth pass, so the axis is 3. If the mask equals no
            // single bit, Axis_No stays 0.
            for (Int32 i = 0; i < BUFFER_MAX_NUM; i++)  // Max 64X_Channel
            {
                if (axis == (AxisMasks)nData)
                {
                    Axis_No = i;
                    break;
                }
                else
                {
                    nData <<= 1;                        // one left shift (x2)
                }
            }
            Log.I($" - Axis {Axis_No}, Stopped");
        }

        private Action<int> CallbackProgramEnd = null;
        private void _ACS_PROGRAMEND(BufferMasks buffer)
        {
            UInt64 nData    = 1;
            Int32 Buffer_No = 0;

            // Bit search for buffers over the whole mask, since buffers that end together come in
            // one event. For example, mask 0x20 gives buffer 5; mask 0x24 clears the flags of
            // buffers 2 and 5 and gives 5. If the mask is empty, Buffer_No stays 0, and that is
            // the entry cleared below.
            for (Int32 i = 0; i < BUFFER_MAX_NUM; i++)  // Max 64
            {
                if (((UInt64)buffer & nData) != 0)
                {
                    Buffer_No = i;
                    BufferRunStatusArr[i] = false;
                }
                nData <<= 1;                            // one left shift (x2)
            }

            // Clears the flag that RunBuffer set, so IsBufferRunning reports false once the
            // controller signals the program end.
            BufferRunStatusArr[Buffer_No] = false;
            // The callback is one-shot. It fires on the first program end of any buffer and is
            // then dropped, so a later RunBuffer must set it again.
            if (CallbackProgramEnd != null)
            {
                CallbackProgramEnd(Buffer_No);
                CallbackProgramEnd = null;
            }
            
            Log.I($" - Buffer {Buffer_No}, Stoppped");
        }

        public bool SendCMD(string strCMD)
        {
            if (!IsActivated) return false;

            // Success means only that the controller returned a non-empty reply; the reply text is
            // not checked.
            return !string.IsNullOrEmpty(_ACS.Transaction(strCMD));
        }

        /** @brief Axis 상대, 절대 운동 명령 함수
         *  @param eAxisNo Axis 번호
         *  @param dPos 운동시킬 포지션 값
         *  @return int
         */
        public int MoveABS(Axis eAxisNo, double dPos)
        {
            try
            {
                _ACS.ToPoint(MotionFlags.ACSC_NONE, eAxisNo, dPos);
            }
            catch (Exception e) 
            { 
                Log.E($"{e.Message}");
                return -3000000;
            }
            return ErrorType.NONE;
        }

        public int MoveMABS(ACSMotor[] motors, double[] dPos)
        {
            // Only the first two motors are moved; motors must hold at least two entries. The
            // array ends with ACSC_NONE as the terminator ToPointM expects. dPos needs a position
            // for each of the two axes.
            Axis[] eAxisNos = new Axis[3] { motors[0].AxisNo, motors[1].AxisNo, Axis.ACSC_NONE };

            try
            {
                _ACS.ToPointM(MotionFlags.ACSC_NONE, eAxisNos, dPos);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
            return ErrorType.NONE;
        }

        /** @brief Axis 상대, 절대 운동 명령 함수
         *  @param eAxisNo Axis 번호
         *  @param dPos 운동시킬 포지션 값
         *  @return int
         */
        public int MoveINC(Axis eAxisNo, double dPos)
        {
            try
            {
                // The relative flag makes dPos an offset from the current target instead of an
                // absolute position.
                _ACS.ToPoint(MotionFlags.ACSC_AMF_RELATIVE, eAxisNo, dPos);
            }
            catch (Exception e)
            {
                Log.E($"{ e.Message}");
                return -3000000;
            }
            return ErrorType.NONE;
        }

        /** @brief Axis Motor On/Off 함수
         *  @param eAxisNo Axis 번호
         *  @param isEnable Motor On/Off 선택
         *  @return bool
         */
        public bool SetMotorEnable(Axis eAxisNo, bool isEnable)
        {
            try
            {
                if(isEnable)
                {
                    _ACS.Enable(eAxisNo);
                }
                else
                {
                    _ACS.Disable(eAxisNo);
                }
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return false;
            }
            return true;
        }

        public void SetMotorDisableAll()
        {
            try
            {
                _ACS.DisableAll();
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
            }
        }

        /** @brief Buffer Run 함수
         *  @param bufferNo Running 시킬 Buffer 번호
         *  @return bool
         */
        public bool RunBuffer(ProgramBuffer bufferNo, string strLabel = "", Action<int> programEnd = null)
        {
            // In simulation no buffer is run and false is returned, so callers see it the same as
            // a failure.
            if (!IsActivated || IsSimul) return false;

            try
            {
                // Set before the run call; the PROGRAMEND handler, StopBuffer or a failed run call
                // sets it back to false.
                BufferRunStatusArr[(int)bufferNo] = true;

                if (strLabel != "")
                {
                    // The callback is stored only when a label is given, and before the run call, so
                    // a program that ends at once still finds it. A run without a label leaves any
                    // earlier callback in place.
                    CallbackProgramEnd = programEnd;
                    _ACS.RunBuffer(bufferNo, strLabel);
                }
                else
                {
                    _ACS.RunBuffer(bufferNo, null);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                // The program did not start: its flag is cleared, and the callback stored for it
                // must not fire for another buffer's end.
                if ((uint)bufferNo < BUFFER_MAX_NUM) BufferRunStatusArr[(int)bufferNo] = false;
                if (strLabel != "") CallbackProgramEnd = null;
                return false;
            }
        }

        /// <summary>
        /// No range check is made; buffNo must be 0 to 63, and the array exists only after
        /// activation.
        /// </summary>
        public bool IsBufferRunning(int buffNo) => BufferRunStatusArr[buffNo];

        /** @brief Axis Immediate Stop 함수
         *  @param eAxisNos Axis 번호
         *  @return void
         */
        public void SetHalt(params Axis[] eAxisNos)
        {
            try
            {
                foreach (Axis axisNo in eAxisNos)
                {
                    _ACS.Halt(axisNo);
                }
            }
            catch (Exception e) { Log.E($"{e.Message}"); }
        }

        public void SetHalt(params int[] eAxisNos)
        {
            try
            {
                foreach (var axisNo in eAxisNos)
                {
                    _ACS.Halt((Axis)axisNo);
                }
            }
            catch (Exception e) { Log.E($"{e.Message}"); }
        }

        public void SetHaltAll()
        {
            if (!IsActivated) return;

            // Halts all axes in one call using the terminated list built at activation.
            try { if (m_arrAxisList != null) _ACS.HaltM(m_arrAxisList); }
            catch (Exception e) { Log.E($"{e.Message}"); }
        }

        /** @brief Buffer Stop 함수
         *  @param bufferNo Stop 시킬 Buffer 번호
         *  @return void
         */
        public void StopBuffer(ProgramBuffer bufferNo)
        {
            if (!IsActivated) return;

            _ACS.StopBuffer(bufferNo);              // Stop Buffer에 대해 Respose consume 시간 고려 필요
            // Waits 10 ms after the stop so the controller can consume the response before the
            // status flag is cleared.
            Thread.Sleep(10);

            BufferRunStatusArr[(int)bufferNo] = false;
        }

        public void StopBuffer(params int[] buffNoList)
        {
            foreach (var buffNo in buffNoList)
            {
                StopBuffer((ProgramBuffer)buffNo);
            }
        }

        /** @brief Axis 위치 읽기
         *  @param eAxisNo Axis 번호
         *  @return 현재 Axis 위치
         */
        public double ReadMotorPosition(Axis eAxisNo)
        {
            try
            {
                if (!IsActivated) return 0;

                return _ACS.GetFPosition(eAxisNo);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return 0;
            }
        }

        public void ControllerReboot(int timeout)
        {
            // Not guarded by IsActivated; a call while disconnected is passed straight to the
            // library.
            _ACS.ControllerReboot(timeout);
        }

        /** @brief Axis 위치값 설정 함수
         *  @param eAxisNo Axis 번호
         *  @param pos Position 설정값
         *  @return bool
         */
        public bool SetCurrentPosition(Axis eAxisNo, double pos)
        {
            try
            {
                _ACS.SetFPosition(eAxisNo, pos);
                return true;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return false;
            }
        }

        /** @brief axis inposition 체크 함수
         *  @param eAxisNo Axis 번호
         *  @return bool (motion done 상태일때 true, Not done 상태일때 false)
         */
        public bool ReadInposition(Axis eAxisNo)
        {
            MotorStates motor_state = _ACS.GetMotorState(eAxisNo);
            // In position means the ACSC_MST_INPOS bit of the motor state is set.
            if ((motor_state & MotorStates.ACSC_MST_INPOS) != 0)
            {
                return true;
            }
            else return false;
        }

        internal double ReadRPosition(Axis axisNo)
        {
            if (!IsActivated)
            {
                return 0;
            }

            return _ACS.GetRPosition(axisNo);
        }

        /** @brief 에러코드 설명 리턴 함수
         *  @param errorCode 에러코드 번호
         *  @return string
         */
        public string GetMotorAlarmDesc(int errorCode)
        {
            return _ACS.GetErrorString(errorCode);
        }

        public int GetMotorAlarmCode(Axis eAxisNo)
        {
            if (!IsActivated)
            {
                return -1000000;
            }
            return _ACS.GetMotorError(eAxisNo);
        }

        public SafetyControlMasks GetFault(Axis eAxisNo)
        {
            if (!IsActivated)
            {
                return 0;
            }
            return _ACS.GetFault(eAxisNo);
        }

        /** @brief Axis Fault clear 함수
         *  @param eAxisNo Fault clear 시킬 Axis 번호
         *  @return void
         */
        public void ClearAlam(Axis eAxisNo)
        {
            // Not guarded and not wrapped, so library exceptions reach the caller.
            _ACS.FaultClear(eAxisNo);
        }

        /** @brief Axis Jog 명령 함수
         *  @param eAxisNo Jog 동작 시킬 Axis 번호
         *  @param direction 운동 방향(postive, nagative)
         *  @return int
         */
        public int Jog(Axis eAxisNo, GlobalDirection direction)
        {
            try
            {
                if (!IsActivated) return -1000000;

                // Any direction other than negative jogs in the positive direction.
                if (direction == GlobalDirection.ACSC_NEGATIVE_DIRECTION)
                {
                    _ACS.Jog(MotionFlags.ACSC_NONE, eAxisNo, -1);
                }
                else
                {
                    _ACS.Jog(MotionFlags.ACSC_NONE, eAxisNo, 1);
                }

                return ErrorType.NONE;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1000000;
            }
        }

        /** @brief Axis Jog 명령 함수 (ToInfinity와 동일)
         *  @param eAxisNo Jog 동작 시킬 Axis 번호
         *  @param velocity 운동 속도
         *  @return int
         */
        public int Jog(Axis eAxisNo, double velocity)
        {
            try
            {
                if (!IsActivated) return -1000000;

                // With the velocity flag, the given velocity is used instead of the axis default.
                // Its sign sets the direction.
                _ACS.Jog(MotionFlags.ACSC_AMF_VELOCITY, eAxisNo, velocity);

                return ErrorType.NONE;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -3000000;
            }
        }

        /** @brief Axis Jog 운동해제 명령 함수
         *  @param eAxisNo Jog 운동 해제시킬 Axis 번호
         *  @return void
         */
        public void stopJogMove(Axis eAxisNo)
        {
            SetHalt(eAxisNo);
        }

        /** @brief Axis Acceleration 설정
         *  @param eAxisNo Acceleration 값 설정할 Axis 번호
         *  @param dVel 설정할 Acceleration 값
         *  @return bool
         */
        public bool setAcceleration(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetAcceleration(eAxisNo, dVel);
            // True only when the value read back equals dVel exactly, as a double comparison. A
            // value the controller rounds or clamps gives false even though it was written.
            if (dVel == _ACS.GetAcceleration(eAxisNo)) return true;
            else return false;
        }

        public bool SetAccelerationImm(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetAccelerationImm(eAxisNo, dVel);

            return true;
        }

        public double GetAcceleration(Axis eAxisNo)
        {
            // -1 is the inactive result, distinct from any real acceleration read back.
            if (!IsActivated) return -1;

            return _ACS.GetAcceleration(eAxisNo);
        }

        /** @brief Axis Deceleration 설정
         *  @param eAxisNo Deceleration 값 설정할 Axis 번호
         *  @param dVel 설정할 Deceleration 값
         *  @return bool
         */
        public bool SetDeceleration(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetDeceleration(eAxisNo, dVel);
            if (dVel == _ACS.GetDeceleration(eAxisNo)) return true;
            else return false;
        }

        public bool SetDecelerationImm(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetDecelerationImm(eAxisNo, dVel);

            return true;
        }

        public double GetDeceleration(Axis eAxisNo)
        {
            if (!IsActivated) return -1;

            return _ACS.GetDeceleration(eAxisNo);
        }

        /** @brief Axis kill Deceleration 설정
         *  @param eAxisNo KillDeceleration 값 설정할 Axis 번호
         *  @param dVel 설정할 Kill Deceleration 값
         *  @return bool
         */
        public bool SetKillDeceleration(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetKillDeceleration(eAxisNo, dVel);
            if (dVel == _ACS.GetKillDeceleration(eAxisNo)) return true;
            else return false;
        }

        public double GetKillDeceleration(Axis eAxisNo)
        {
            if (!IsActivated) return -1;

            return _ACS.GetKillDeceleration(eAxisNo);
        }

        /** @brief Axis Kill stop 함수
         *  @param eAxisNo Killstop 시킬 Axis 번호
         *  @return void
         */
        public void SetKill(Axis eAxisNo)
        {
            try
            {
                _ACS.Kill(eAxisNo);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
            }
        }

        /** @brief Axis Jerk 설정
         *  @param eAxisNo Jerk 값 설정할 Axis 번호
         *  @param dVel 설정할 Jerk 값
         *  @return bool
         */
        public bool setJerk(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetJerk(eAxisNo, dVel);
            if (dVel == _ACS.GetJerk(eAxisNo)) return true;
            else return false;
        }

        public bool SetJerkImm(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetJerkImm(eAxisNo, dVel);

            return true;
        }

        public double GetJerk(Axis eAxisNo)
        {
            if (!IsActivated) return -1;

            return _ACS.GetJerk(eAxisNo);
        }

        public void LoadBuffersFromFile(string strPath)
        {
            if (!IsActivated || IsSimul) return;

            _ACS.LoadBuffersFromFile(strPath);
        }

        /** @brief Axis Velocity 설정
         *  @param eAxisNo Velocity 값 설정할 Axis 번호
         *  @param dVel 설정할 Velocity 값
         *  @return bool
         */
        public bool SetVelocity(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetVelocity(eAxisNo, dVel);
            if (dVel == _ACS.GetVelocity(eAxisNo)) return true;
            else return false;
        }

        public bool SetVelocityImm(Axis eAxisNo, double dVel)
        {
            if (!IsActivated) return false;

            _ACS.SetVelocityImm(eAxisNo, dVel);

            return true;
        }

        public double GetVelocity(Axis eAxisNo)
        {
            if (!IsActivated) return -1;

            return _ACS.GetVelocity(eAxisNo);
        }

        /// <summary>
        /// Returns 0 when not activated, the same as a stopped axis.
        /// </summary>
        public double GetFeedbackVelocity(Axis eAxis) => IsActivated ? _ACS.GetFVelocity(eAxis) : 0;

        /// <summary>
        /// SetFPosition이 현재 0이 되는 효과를 내고 있음.
        /// </summary>
        /// <param name="eAxisNo"></param>
        public void SetZeroPosition(Axis eAxisNo)
        {
            try
            {
                // Uses the axis number as a buffer number: the buffer with the same index as the
                // axis is stopped before its position is zeroed.
                if (IsBufferRunning((int)eAxisNo)) {
                    Log.FuncW($"Run buffer fail. Buffer({(int)eAxisNo}) is running!!!");
                    StopBuffer((int)eAxisNo);
                }
                _ACS.SetFPosition(eAxisNo, 0);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
            }
        }

        /** @brief 축 전체 포지션 정보 읽기
         *  @param dPosition position array 시작 주소
         *  @return void
         */
        public void readACSAxisCurrentPositionAll(ref double[] dPosition)
        {
            // The array index is used as the axis number, so the caller's array length decides how
            // many axes are read.
            for (int i = 0; i < dPosition.Length; i++)
                {
                    dPosition[i] = ReadMotorPosition((Axis)i);
                }
        }

        /** @brief 축 전체 servo overload 정보 읽기
         *  @param dOverload overload array 시작 주소
         *  @return void
         */
        public void readACSAxisCurrentOverloadAll(ref double[] dOverload)
        {
            for (int i = 0; i < dOverload.Length; i++)
                dOverload[i] = GetAxisCurrentOverload((Axis)i);
        }

        public double GetAxisCurrentOverload(Axis eAxisNo)
        {
            // ACS variable "RMS" means servo current ratio
            if (ReadVariableReal("RMS", out double ret, (int)eAxisNo))
            {
                return ret;
            }
            return 0;
        }

        /** @brief AUTO PROCESS RUN시 axis move gain 체크
         *  @param eAxis check할 Axis 번호
         *  @return bool true : check ok  false : check 중지
         */
        public bool checkMoveComp(Axis eAxis)
        {
            return true;
        }

        public bool clearInterfaceSignalAll()
        {
            return true;
        }

        /** @brief 모터 soft limit 설정 read
         *  @param eAxis soft limit을 읽을 Axis 번호
         *  @param bPlusLimit + limit 여부
         *  @return double +, - limit 값
         */
        public double GetMotorSoftLimit(Axis eAxis, bool bPlusLimit)
        {
            try
            {
                double softLimit = Double.NaN;
                if (bPlusLimit == true)
                {
                    //- 설비 리미트 있어 약간 empty공간으로 표현, 1 pulse 넘어가면 fault start.....
                    softLimit = (double)_ACS.ReadVariable("SRLIMIT", ProgramBuffer.ACSC_NONE, (int)eAxis, (int)eAxis, -1, -1) - 0.1;
                }
                else
                {
                    // Moves the limit 0.1 inward from SLLIMIT. For example, SLLIMIT -100 gives
                    // -99.9.
                    softLimit = (double)_ACS.ReadVariable("SLLIMIT", ProgramBuffer.ACSC_NONE, (int)eAxis, (int)eAxis, -1, -1) + 0.1;
                }
                return softLimit;
            }
            catch (Exception e)
            {
                Log.E($"Error : {e.Message}");
                return Double.NaN;
            }
        }

        public bool IsHPLimit(Axis eAxis)
        {
            if (!IsActivated) {
                return false;
            }
            SafetyControlMasks fault = _ACS.GetFault(eAxis) ;
            // ACSC_SAFETY_RL is the hardware right limit bit; the other limit checks differ only
            // in the mask they test.
            if ((fault & SafetyControlMasks.ACSC_SAFETY_RL) != 0)
            {
                return true;
            }
            else return false;
        }
        public bool IsHNLimit(Axis eAxis)
        {
            if (!IsActivated)
            {
                return false;
            }
            SafetyControlMasks fault = _ACS.GetFault(eAxis);
            if ((fault & SafetyControlMasks.ACSC_SAFETY_LL) != 0)
            {
                return true;
            }
            else return false;
        }
        public bool IsSPLimit(Axis eAxis)
        {
            if (!IsActivated)
            {
                return false;
            }
            SafetyControlMasks fault = _ACS.GetFault(eAxis);
            if ((fault & SafetyControlMasks.ACSC_SAFETY_SRL) != 0)
            {
                return true;
            }
            else return false;
        }
        public bool IsSNLimit(Axis eAxis)
        {
            if (!IsActivated)
            {
                return false;
            }
            SafetyControlMasks fault = _ACS.GetFault(eAxis);
            if ((fault & SafetyControlMasks.ACSC_SAFETY_SLL) != 0)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Read ACS Input signal status 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public int GetInput(int port, int bit)
        {
            try
            {
                // -1 marks both inactive and failed reads, so it is distinct from the bit values 0
                // and 1.
                if (!IsActivated) return -1;

                return _ACS.GetInput(port, bit);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        public int GetInputPort(int port)
        {
            try
            {
                if (!IsActivated) return -1;

                return _ACS.GetInputPort(port);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Read ACS output signal status 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public int GetOutput(int port, int bit)
        {
            try
            {
                if (!IsActivated) return -1;

                return _ACS.GetOutput(port, bit);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Read ACS output port status 
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public int GetOutputPort(int port)
        {
            try
            {
                if (!IsActivated) return -1;

                return _ACS.GetOutputPort(port);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Set ACS output signal 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="bit"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetOutput(int port, int bit, int value)
        {
            try
            {
                if (!IsActivated) return false;

                _ACS.SetOutput(port, bit, value);

                return true;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return false;
            }
        }

        public ACSC_WAITBLOCK SetOutputAsync(int port, int bit, int value)
        {
            try
            {
                // An inactive or failed call gives a wait block with a zero event handle and Ret
                // -1. GetResult should not be waited on with it.
                if (!IsActivated) return new ACSC_WAITBLOCK() { Event = IntPtr.Zero, Ret = -1 };

                return _ACS.SetOutputAsync(port, bit, value);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return new ACSC_WAITBLOCK() { Event = IntPtr.Zero, Ret = -1 };
            }
        }

        /// <summary>
        /// Set ACS output port 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetOutputPort(int port, int value)
        {
            try
            {
                if (!IsActivated) return false;

                _ACS.SetOutputPort(port, value);

                return true;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return false;
            }
        }

        public object GetResult(ACSC_WAITBLOCK waitBlock, int timeout)
        {
            try
            {
                if (!IsActivated) return null;

                return _ACS.GetResult(waitBlock, timeout);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Read ACS analog signal status 
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public double GetAnalogInputNT(int port)
        {
            try
            {
                // NaN marks an inactive or failed analog read, so it can't be mistaken for a
                // measured voltage.
                if (!IsActivated) return double.NaN;

                return _ACS.GetAnalogInputNT(port);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return double.NaN;
            }


        }
        /// <summary>
        /// Read ACS analog signal status 
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public double GetAnalogOutputNT(int port)
        {
            try
            {
                if (!IsActivated) return double.NaN;

                return _ACS.GetAnalogOutputNT(port);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return double.NaN;
            }
        }

        /// <summary>
        /// Set controller AnalogOutput value (-10 to 10)
        /// </summary>
        /// <param name="port"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetAnalogOutputNT(int port, double value)
        {
            try
            {
                if (!IsActivated) return false;

                _ACS.SetAnalogOutputNT(port, value);

                return true;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Read ACS extended input signal status 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public int GetExtInput(int port, int bit)
        {
            try
            {
                if (!IsActivated) return -1;

                return _ACS.GetExtInput(port, bit);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        public int GetExtInputPort(int port)
        {
            try
            {
                if (!IsActivated) return -1;

                return _ACS.GetExtInputPort(port);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Read ACS extended output signal status 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        public int GetExtOutput(int port, int bit)
        {
            try
            {
                if (!IsActivated) return -1;

                return _ACS.GetExtOutput(port, bit);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        public int GetExtOutputPort(int port)
        {
            try
            {
                if (!IsActivated) return -1;

                return _ACS.GetExtOutputPort(port);
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return -1;
            }
        }

        /// <summary>
        /// Set ACS extended output signal 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="bit"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetExtOutput(int port, int bit, int value)
        {
            try
            {
                if (!IsActivated) return false;

                _ACS.SetExtOutput(port, bit, value);

                return true;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return false;
            }
        }

        public bool SetExtOutputPort(int port, int value)
        {
            try
            {
                if (!IsActivated) return false;

                _ACS.SetExtOutputPort(port, value);

                return true;
            }
            catch (Exception e)
            {
                Log.E($"{e.Message}");
                return false;
            }
        }

        public int ReadVariableInt(string VariableName)
        {
            // In simulation every integer read returns 1 without contacting the controller.
            if (IsSimul) return 1;

            object ansObj = ReadVariable(VariableName, ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);

            if (ansObj is int ansINT)
            {
                return ansINT;
            }
            else Log.E($"ReadVariable {VariableName} Error : {ansObj}"); 
            // 0 is also returned when the value isn't an int, so a failed read can't be told apart
            // from a real 0.
            return 0;
        }

        public bool ReadVariableInt(string VariableName, out int val, int index = -1)
        {
            val = 0;

            if (!IsActivated)
            {
                return false;
            }

            // Passing index as both from and to reads a single element. -1 reads the whole scalar.
            object ansObj = ReadVariable(VariableName, ProgramBuffer.ACSC_NONE, index, index, -1, -1);

            if (ansObj is int ansINT)
            {
                val = ansINT;
                return true;
            }
            else return false;
        }

        public bool ReadVariableIntArr(string VariableName, out int[] val, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1)
        {
            val = null;
            if (!IsActivated)
            {
                return false;
            }

            object ansObj = ReadVariable(VariableName, nBuf, from1, to1, -1, -1);

            // Only an int array result counts as success. A scalar or a real array result returns
            // false with val left null.
            if (ansObj is int[] ansINT && ansINT != null)
            {
                val = ansINT;
                return true;
            }
            else return false;
        }

        public bool ReadVariableIntArrRef(string VariableName, ref int[] val, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1)
        {
            if (!IsActivated)
            {
                return false;
            }

            object ansObj = ReadVariable(VariableName, nBuf, from1, to1, -1, -1);

            if (ansObj is int[] ansINT && ansINT != null)
            {
                // Replaces the caller's reference with the returned array instead of filling the
                // existing one. val is untouched on failure.
                val = ansINT;
                return true;
            }
            else return false;
        }

        public bool ReadVariableReal(string VariableName, out double val, int index = -1)
        {
            val = 0;
            if (!IsActivated)
            {
                return false;
            }

            object ansObj = ReadVariable(VariableName, ProgramBuffer.ACSC_NONE, index, index, -1, -1);
            if (ansObj is double ansDouble)
            {
                val = ansDouble;

                return true;
            }
            else return false;
        }

        public bool ReadVariableRealArr(string VariableName, out double[] val, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1)
        {
            val = null;
            if (!IsActivated)
            {
                return false;
            }

            object ansObj = ReadVariable(VariableName, nBuf, from1, to1, -1, -1);

            if (ansObj is double[] ansDouble && ansDouble != null) 
            {
                val = ansDouble;
                return true;
            }
            else return false;
        }

        public bool ReadVariableRealMatrix(string VariableName, out double[,] val, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            val = null;
            if (!IsActivated)
            {
                return false;
            }

            object ansObj = ReadVariable(VariableName, nBuf, from1, to1, from2, to2);

            // The result must be a two-dimensional double array. A one-dimensional result from a
            // single-row range returns false.
            if (ansObj is double[,] ansArr)
            {
                val = ansArr;
                return true;
            }
            else return false;
        }

        public bool ReadVariableIntMatrix(string VariableName, out int[,] val, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            val = null;
            if (!IsActivated)
            {
                return false;
            }

            object ansObj = ReadVariable(VariableName, nBuf, from1, to1, from2, to2);

            if (ansObj is int[,] ansArr)
            {
                val = ansArr;
                return true;
            }
            else return false;
        }

        public object ReadVariable(string VariableName, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            try
            {
                if (!IsActivated)
                {
                    return null;
                }

                return _ACS.ReadVariable(VariableName, nBuf, from1, to1, from2, to2);
            }
            catch (Exception e)
            {
                // In simulation read exceptions are swallowed without logging. Both paths return
                // null, which the typed readers treat as failure.
                if (!IsSimul)
                {
                    Log.E($"ReadVariable {VariableName} Exception : {e.Message}");
                    return null;
                }

                return null;
            }
        }

        private bool WriteVariableInt(string VariableName, int Value)
        {
            _ACS.WriteVariable(Value, VariableName, ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
            // Reads the variable back and succeeds only when it equals the written value. The cast
            // throws if the variable isn't an int.
            if ((int)_ACS.ReadVariable(VariableName, ProgramBuffer.ACSC_NONE, -1, -1, -1, -1) == Value)
                return true;
            else return false;
        }

        public bool WriteVariableInt(string VariableName, int val, int idx = -1)
        {
            // In simulation writes report success without sending anything.
            if (IsSimul) return true;

            if (!IsActivated)
            {
                return false;
            }

            // idx is used as both from and to, so one element is written. -1 writes the scalar.
            return WriteVariable(VariableName, val, ProgramBuffer.ACSC_NONE, idx, idx, -1, -1);
        }

        public bool WriteVariableIntArr(string VariableName, int[] val, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1)
        {
            if (IsSimul) return true;

            if (!IsActivated)
            {
                return false;
            }

            return WriteVariable(VariableName, val, nBuf, from1, to1, -1, -1);
        }

        public bool WriteRealVariable(string VariableName, object val)
        {
            if (IsSimul) return true;

            if (!IsActivated) return false;

            // Logs each value at verbose level before writing it.
            Log.V(string.Format("ACS variable[{0}] : {1}", VariableName, val));
            return WriteVariable(VariableName, val, ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
        }

        public bool WriteRealVariableArr(string VariableName, double[] val, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1)
        {
            // Unlike the integer writers, this one has no simulation shortcut and returns false in
            // simulation when not activated.
            if (!IsActivated)
            {
                return false;
            }

            return WriteVariable(VariableName, val, nBuf, from1, to1, -1, -1);
        }

        public bool WriteRealMatrixVariable(string VariableName, double[,] matrix, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            if (!IsActivated)
            {
                return false;
            }

            return WriteVariable(VariableName, matrix, nBuf, from1, to1, from2, to2);
        }

        public bool WriteIntMatrixVariable(string VariableName, int[,] matrix, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            if (!IsActivated)
            {
                return false;
            }

            return WriteVariable(VariableName, matrix, nBuf, from1, to1, from2, to2);
        }

        public bool WriteVariable(string VariableName, object Value, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            try
            {
                if (!IsActivated) return false;

                _ACS.WriteVariable(Value, VariableName, nBuf, from1, to1, from2, to2);
                // Every write waits 10 ms after the call returns, so writing in a loop costs at
                // least 10 ms per call.
                Thread.Sleep(10);
            }
            catch (Exception e)
            {
                Log.E($"WriteVariable {VariableName} Exception : {e.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 모터 상태를 가져온다.
        /// </summary>
        /// <param name="axisNo"></param>
        /// <returns></returns>
        public MotorStates GetMotorState(Axis axisNo)
        {
            // 0 means no state bits are set, so an inactive device reads as not enabled and not in
            // position.
            if (!IsActivated) return (MotorStates)0;

            return _ACS.GetMotorState(axisNo);
        }
    }
}
