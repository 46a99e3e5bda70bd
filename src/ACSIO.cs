using ACS.SPiiPlusNET;
using Aurora.Api;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AuroraACS
{
    /// <summary>
    /// Digital IO over the ACS controller. It keeps a background poll that maps raw port words into
    /// per-bit AddrInfo values, and offers direct reads and writes either through the controller's
    /// own IO (Internal) or through named EtherCAT variables.
    /// </summary>
    public class ACSIO : Device
    {
        private readonly Logger Log = new Logger("ACSDIO");

        private int _failCount = 0;

        private ACSDevice _ACS;

        public int[] BuffDIN { get; set; }

        public int[] BuffDOUT { get; set; }

        /// <summary>
        /// 입력 bit 별 주소 List
        /// </summary>
        public List<AddrInfo> BitInputs { get; private set; }

        /// <summary>
        /// 출력 bit 별 주소 List
        /// </summary>
        public List<AddrInfo> BitOutputs { get; private set; }

        public List<bool> InputBuffer { get; set; }

        public List<bool> OutputBuffer { get; set; }

        private ACSIOConfig _Config;

        private eIOType _Type;

        private string EC_DIN = "EC_DIN";

        private string EC_DOUT = "EC_DOUT";

        private string EC_AIN = "EC_AIN";

        private string EC_AOUT = "EC_AOUT";

        private object _LockInputObject = new object();
        private object _LockOutputObject = new object();

        private CancellationTokenSource _cts;

        public ACSIO(ACSDevice acs)
        {
            this.Type = DeviceType.IO;
            this._ACS = acs;
        }

        private void Init()
        {
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            _Config = config as ACSIOConfig;

            if (_ACS.IsActivated == false)
            {
                // Fails when the parent ACS device is not active yet, so the controller must be
                // activated before this IO device.
                return -4000000;
            }

            IsSimul = _ACS.IsSimul;

            _Type = _Config.Type;

            // Only the BeckHoff type takes variable names from config; other types keep the EC_DIN
            // and EC_DOUT defaults.
            if (_Type == eIOType.BeckHoff)
            {
                EC_DIN = _Config.InputIOName;

                EC_DOUT = _Config.OutputIOName;
            }

            this.BuffDIN = new int[_Config.IO_INPUT_BOARD_NUM];
            this.BuffDOUT = new int[_Config.IO_OUTPUT_BOARD_NUM];

            this.BitInputs = _Config.InputList;
            this.BitOutputs = _Config.OutputList;

            // These are capacities only, so both lists start empty and hold board count times
            // IO_COUNT entries at most; with the defaults 6 * 8 = 48.
            InputBuffer = new List<bool>(_Config.IO_INPUT_BOARD_NUM * _Config.IO_COUNT);
            OutputBuffer = new List<bool>(_Config.IO_OUTPUT_BOARD_NUM * _Config.IO_COUNT);

            // The poll runs every 500 ms, overriding the 100 ms default of StartMonitoring.
            StartMonitoring(500);

            return ErrorType.NONE;
        }

        /// <summary>
        /// 입력 및 출력 맵 상시 갱신
        /// </summary>
        public void StartMonitoring(int intervalMs = 100)
        {
            _failCount = 0;

            _cts = new CancellationTokenSource();

            Task.Run(() => MonitoringLoop(intervalMs, _cts.Token));
        }

        private async Task MonitoringLoop(int intervalMs, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Once more than RetryCount rounds in a row have failed, the device is
                    // deactivated; that cancels the token, so the loop ends after the following delay.
                    if (_failCount > _Config.RetryCount)
                    {
                        Deactivate();

                        System.Windows.MessageBox.Show("ACS IO Interface DeActivate");
                    }
                    // Inputs are read before outputs; if the input read throws, the output read is
                    // skipped for that cycle.
                    ReadInputIOAll();
                    ReadOutputIOAll();

                    _failCount = 0;
                }
                // ACSDevice.ReadVariable answers null for a failed read, so a failed round ends in
                // a NullReferenceException, not an ACSException; every exception counts.
                catch (Exception ex)
                {
                    Console.WriteLine($"ACS IO 상태 갱신 실패: {ex.Message}");

                    _failCount++;
                }

                // Cancelling during the delay throws TaskCanceledException, and that is what ends
                // the task.
                await Task.Delay(intervalMs, token);
            }
        }

        public void StopMonitoring()
        {
            _cts?.Cancel();
        }

        protected override int DoDeactivate()
        {
            StopMonitoring();

            return ErrorType.NONE;
        }

        /// <summary>
        /// Returns true when the port and bit are both in range. The single-argument helpers below
        /// return true when out of range, which is the opposite sense.
        /// </summary>
        private bool CheckInputRange(int port, int bit = 0)
        {
            if (CheckInputRange(port)) { return false; }

            if (CheckBit(bit)) { return false; }

            return true;
        }

        private bool CheckOutputRange(int port, int bit = 0)
        {
            if (CheckOutputRange(port)) { return false; }

            if (CheckBit(bit)) { return false; }

            return true;
        }

        /// <summary>
        /// Returns true when the port is out of range.
        /// </summary>
        private bool CheckInputRange(int port)
        {
            return port < 0 || port >= _Config.IO_INPUT_BOARD_NUM;
        }

        private bool CheckOutputRange(int port)
        {
            return port < 0 || port >= _Config.IO_OUTPUT_BOARD_NUM;
        }

        /// <summary>
        /// Returns true when the bit is outside 0 to IO_COUNT - 1.
        /// </summary>
        private bool CheckBit(int bit)
        {
            return bit < 0 || bit >= _Config.IO_COUNT;
        }

        /// <summary>
        /// 입력 port 의 bit 의 상태를 얻습니다.
        /// </summary>
        /// <param name="port">포트</param>
        /// <param name="bit">비트</param>
        /// <returns>-1 : 실패, 0 : Off, 1 : On</returns>
        public int GetInputValue(int port, int bit)
        {
            if (!CheckInputRange(port, bit)) { return -1; }

            if (BuffDIN != null)
            {
                return GetBitValue(bit, BuffDIN[port]);
            }
            return -1;
        }

        /// <summary>
        /// 출력 port 의 bit 의 상태를 얻습니다.
        /// </summary>
        /// <param name="port">포트</param>
        /// <param name="bit">비트</param>
        /// <returns>-1 : 실패, 0 : Off, 1 : On</returns>
        public int GetOutputValue(int port, int bit)
        {
            if (!CheckOutputRange(port, bit)) { return -1; }

            if (BuffDOUT != null)
            {
                return GetBitValue(bit, BuffDOUT[port]);
            }
            return -1;
        }

        /// <summary>
        /// 출력 port 의 bit 의 상태를 설정합니다.
        /// </summary>
        /// <param name="port">포트</param>
        /// <param name="bit">비트</param>
        /// <param name="value">0 : Off, 그 외(1) : On</param>
        /// <returns>false : 실패, true : 성공</returns>
        public bool SetOutput(int port, int bit, int value)
        {
            if (CheckOutputRange(port)) { return false; }

            if (_Type == eIOType.Internal)
            {
                return _ACS.SetOutput(port, bit, value);
            }

            bool bRes = false;

            // The lock covers the read-modify-write of this method only; other writers to the same
            // port are not serialized.
            lock (_LockInputObject)
            {
                int nVal, nBtVal;

                nVal = GetOutputInternal(port, bit, out nBtVal);

                // A failed read or a bit out of range writes nothing.
                if (nVal == -1) { return false; }

                // Any value other than 0 means On, and is compared with the bit read back as 1.
                if ((value != 0 ? 1 : 0) == nVal)
                {
                    // 이미 설정되어 있음
                    return true;
                }

                nBtVal ^= GetBitPos(bit);

                bRes = SetOutputPort(port, nBtVal);
            }

            return bRes;
        }

        /// <summary>
        /// 입력 port 의 bit 의 상태를 얻습니다.
        /// </summary>
        /// <param name="port">포트</param>
        /// <param name="bit">비트</param>
        /// <returns>-1 : 실패, 0 : Off, 1 : On</returns>
        internal int GetInput(int port, int bit)
        {
            if (!CheckInputRange(port, bit)) { return -1; }

            if (_Type == eIOType.Internal)
            {
                return _ACS.GetInput(port, bit);
            }

            // A failed read returns -1, which is passed on as the failure, not read as bits.
            int buf = GetNodeInternal(EC_DIN, port);

            return buf == -1 ? -1 : GetBitValue(bit, buf);
        }

        /// <summary>
        /// 입력 port 의 상태를 얻습니다.
        /// </summary>
        /// <param name="port">포트</param>
        /// <returns>읽은 값, -1일 시 실패</returns>
        internal int GetInputPort(int port)
        {
            if (CheckInputRange(port)) { return -1; }

            if (_Type == eIOType.Internal)
            {
                return _ACS.GetInputPort(port);
            }

            return GetNodeInternal(EC_DIN, port);
        }

        /// <summary>
        /// 출력 port 의 bit 의 상태를 얻습니다.
        /// </summary>
        /// <param name="port">포트</param>
        /// <param name="bit">비트</param>
        /// <returns>-1 : 실패, 0 : Off, 1 : On</returns>
        internal int GetOutput(int port, int bit)
        {
            if (!CheckOutputRange(port, bit)) { return -1; }

            if (_Type == eIOType.Internal)
            {
                return _ACS.GetOutput(port, bit);
            }

            int buf = GetNodeInternal(EC_DOUT, port);

            return buf == -1 ? -1 : GetBitValue(bit, buf);
        }

        /// <summary>
        /// 출력 port 의 상태를 얻습니다.
        /// </summary>
        /// <param name="port">포트</param>
        /// <returns>읽은 값, -1일 시 실패</returns>
        internal int GetOutputPort(int port)
        {
            if (CheckOutputRange(port)) { return -1; }

            if (_Type == eIOType.Internal)
            {
                return _ACS.GetOutputPort(port);
            }

            return GetNodeInternal(EC_DOUT, port);
        }

        /// <summary>
        /// 전체 입력값 상태를 얻습니다.
        /// </summary>
        /// <returns>null : 실패, 전체 값 : 성공</returns>
        internal int[] GetInputAll()
        {
            // Simulation returns a single element of 200, whatever the board count.
            if (IsSimul)
            {
                return Enumerable.Repeat<int>(200, 1).ToArray();
            }

            // When not activated it returns { -1 }, while GetOutputAll returns null in the same
            // case.
            int[] nVals = new int[] { -1 };

            if (!IsActivated) { return nVals; }

            int[] bVals;

            if (_Type == eIOType.Internal)
            {
                nVals = new int[this._Config.IO_INPUT_BOARD_NUM];

                for (int i = 0; i < this._Config.IO_INPUT_BOARD_NUM; i++)
                {
                    nVals[i] = GetInputPort(i);
                }

                return nVals;
            }

            if (!_ACS.ReadVariableIntArr(EC_DIN, out bVals))
            {
                return null;
            }

            return bVals;
        }

        /// <summary>
        /// 전체 출력값 상태를 얻습니다.
        /// </summary>
        /// <returns>null : 실패, 전체 값 : 성공</returns>
        internal int[] GetOutputAll()
        {
            if (IsSimul)
            {
                return Enumerable.Repeat<int>(200, 1).ToArray();
            }

            if (!IsActivated) { return null; }

            int[] nVals;

            if (_Type == eIOType.Internal)
            {
                int[] nVals2 = new int[this._Config.IO_OUTPUT_BOARD_NUM];

                for (int i = 0; i < this._Config.IO_OUTPUT_BOARD_NUM; i++)
                {
                    nVals2[i] = GetOutputPort(i);
                }

                return nVals2;
            }

            if (!_ACS.ReadVariableIntArr(EC_DOUT, out nVals))
            {
                return null;
            }

            return nVals;
        }

        /// <summary>
        /// 전체 출력값 상태를 설정합니다.
        /// </summary>
        /// <param name="vals">설정할 값</param>
        internal bool SetOutputAll(int[] vals)
        {
            if (!IsActivated) { return false; }

            if (_Type == eIOType.Internal)
            {
                // Stops at the first port that fails, so earlier ports stay written.
                for (int i = 0; i < vals.Length; ++i)
                {
                    if (!_ACS.SetOutputPort(i, vals[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            if (!_ACS.WriteVariableIntArr(EC_DOUT, vals))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 단일 값을 얻을 때 원하는 bit 의 값을 0 or 1 로 반환
        /// </summary>
        /// <param name="pos">위치</param>
        /// <param name="val">값</param>
        /// <returns>0 : Off, 1 : On</returns>
        private int GetBitValue(int pos, int val)
        {
            // Example: val 0b1010, pos 3 gives 1.
            return (val >> pos) & 1;
        }

        /// <summary>
        /// 원하는 bit 위치의 1을 생성
        /// </summary>
        /// <param name="pos">위치 값</param>
        /// <param name="val">셋 할 값 (0 or 1)</param>
        /// <returns>설정 값</returns>
        private int GetBitPos(int pos, int val = 1)
        {
            // Example: pos 3 gives 8.
            return val << pos;
        }

        /// <summary>
        /// 내부에서 사용 ACS 로 부터 읽은 단일 node 정보를 얻음
        /// </summary>
        /// <param name="node">노드</param>
        /// <returns>-1 실패, 그 외 성공</returns>
        private int GetNodeInternal(string inout, int node)
        {
            int val;

            if (_ACS.ReadVariableInt(inout, out val, index: node))
            {
                return val;
            }
            return -1;
        }

        /// <summary>
        /// 내부에서 사용
        /// ACS 로 부터 읽은 출력 node 의 bit 상태를 읽음, 출력 비트 하나만 변경하고 싶을 때 사용
        /// </summary>
        /// <param name="node">출력 노드</param>
        /// <param name="bit">출력 비트 0~(Count-1)</param>
        /// <param name="val">읽은 출력 bit 값 (out)</param>
        /// <returns>-1 : 실패, 0 : Off, 1 : On</returns>
        internal int GetOutputInternal(int node, int bit, out int val)
        {
            val = -1;
            if (!CheckOutputRange(node, bit)) { return -1; }

            val = GetNodeInternal(EC_DOUT, node);

            return val == -1 ? -1 : GetBitValue(bit, val);
        }

        /// <summary>
        /// 출력 port 의 값을 설정합니다.
        /// </summary>
        /// <param name="node">노드</param>
        /// <param name="value">설정할 값</param>
        /// <returns>ture : 성공, false : 실패</returns>
        private bool SetOutputPort(int node, int value)
        {
            if (!IsActivated) { return false; }

            if (CheckOutputRange(node)) { return false; }

            bool bRes = false;

            // In simulation only the local buffer changes; the controller is not written.
            if (IsSimul)
            {
                BuffDOUT[node] = value;
                bRes = true;
            }
            else
            {
                bRes = _ACS.WriteVariableInt(EC_DOUT, value, idx: node);
            }
            return bRes;
        }

        private void ReadInputIOAll()
        {
            try
            {
                // Reads the configured name whatever the IO type, so Internal IO is polled through
                // the same variable.
                string inputIO = _Config.InputIOName;

                // Reads elements 0 to IO_INPUT_BOARD_NUM - 1 of the array, one word per board; the
                // cast assumes the library returns int[] for a range.
                int[] values = (int[])(_ACS.ReadVariable(inputIO, ProgramBuffer.ACSC_NONE, 0, _Config.IO_INPUT_BOARD_NUM - 1, -1, -1));

                lock (_LockInputObject)
                {
                    BuffDIN = values;
                    // 매핑
                    for (int i = 0; i < BitInputs.Count; i++)
                        BitInputs[i].Value = (values[BitInputs[i].Port] & (1 << (BitInputs[i].Bit))) > 0;
                }
            }
            catch (ACSException e)
            {
                Log.I(e.Message, "ReadInputIOAll");
                throw;
            }
        }

        /// <summary>
        /// IONo is a flat bit number: with IO_COUNT 8, IONo 13 means port 1, bit 5. It reads
        /// ECAT_IN directly, not the configured name.
        /// </summary>
        public bool ReadInputIO(int IONo)
        {
            int data;
            int Port = IONo / _Config.IO_COUNT;
            int Bit = IONo % _Config.IO_COUNT;
            string sVariableName = "ECAT_IN";

            data = (int)_ACS.ReadVariable(sVariableName, ProgramBuffer.ACSC_NONE, Port, Port, -1, -1);

            return (data & (1 << Bit)) > 0;
        }

        private void ReadOutputIOAll()
        {
            try
            {
                string outputIO = _Config.OutputIOName;

                int[] values = (int[])(_ACS.ReadVariable(outputIO, ProgramBuffer.ACSC_NONE, 0, _Config.IO_OUTPUT_BOARD_NUM - 1, -1, -1));

                lock (_LockOutputObject)
                {
                    BuffDOUT = values;
                    // 매핑
                    for (int i = 0; i < BitOutputs.Count; i++)
                        BitOutputs[i].Value = (values[BitOutputs[i].Port] & (1 << (BitOutputs[i].Bit))) > 0;
                }
            }
            catch (ACSException e)
            {
                Log.I(e.Message, "ReadOutputIOAll");
                throw;
            }
        }

        public bool ReadOutputIO(int IONo)
        {
            int data;
            int Port = IONo / _Config.IO_COUNT;
            int Bit = IONo % _Config.IO_COUNT;
            string sVariableName = "ECAT_OUT";

            data = (int)_ACS.ReadVariable(sVariableName, ProgramBuffer.ACSC_NONE, Port, Port, -1, -1);

            return (data & (1 << Bit)) > 0;
        }

        /// <summary>
        /// Reads the word, then sets or clears the bit and writes it back; this is not atomic
        /// against other writers of the same port. ACS errors return false and do not propagate;
        /// a failed read reaches here as a null word.
        /// </summary>
        public bool WriteOutputIO(int IONo, bool bOn)
        {
            try
            {
                int Port = IONo / _Config.IO_COUNT;
                int Bit = IONo % _Config.IO_COUNT;

                // read the output value
                string sVariableName = "ECAT_OUT";
                int iData = (int)_ACS.ReadVariable(sVariableName, ProgramBuffer.ACSC_NONE, Port, Port, -1, -1);

                // calculate new value
                if (bOn)
                    iData |= (1 << Bit);
                else
                    iData &= ~(1 << Bit);

                // write the new value
                if (!_ACS.WriteVariable(sVariableName, iData, ProgramBuffer.ACSC_NONE, Port, Port, -1, -1))
                    return false;

                return true;
            }
            catch (Exception e)
            {
                Log.W(e.Message, "WriteOutputIO");
                return false;
            }
        }

        public double GetAnalogInputNT(int port) => _ACS.GetAnalogInputNT(port);

        public double GetAnalogOutputNT(int port) => _ACS.GetAnalogOutputNT(port);

        public bool SetAnalogOutputNT(int port, double value) => _ACS.SetAnalogOutputNT(port, value);

        public int GetExtInput(int port, int bit) => _ACS.GetExtInput(port, bit);

        public int GetExtInputPort(int port) => _ACS.GetExtInputPort(port);

        public int GetExtOutput(int port, int bit) => _ACS.GetExtOutput(port, bit);

        public int GetExtOutputPort(int port) => _ACS.GetExtOutputPort(port);

        public bool SetExtOutput(int port, int bit, int value) => _ACS.SetExtOutput(port, bit, value);

        public bool SetExtOutputPort(int port, int value) => _ACS.SetExtOutputPort(port, value);
    }
}
