/*
 * Tests ACSDevice against a controller it gets from the static Connect and WaitUntil helpers. The
 * tests are grouped by area: activation, point moves, motor enable, program buffers, stops,
 * positions, motion profile, jog, limits and faults, digital, analog and extended IO, variables,
 * commands and current overload. Most tests connect, enable the axes they move, issue a command,
 * wait until the axes stop and then compare exact read-back values. Several areas also call the
 * same methods on a device that was never activated, fixing the value each method returns then
 * (false, -1, 0, NaN, null or a fixed error code). The last class runs in a non-parallel
 * collection because the process-wide connection list must belong to it alone.
 */
using System;
using System.IO;
using System.Threading;
using ACS.SPiiPlusNET;
using Aurora.Api.Devices;
using Xunit;
using static AuroraACS.Tests.Controller;

namespace AuroraACS.Tests
{
    /// <summary>
    /// Each test builds its own device through Connect or the constructor, and the expectations
    /// assume fresh state, such as positions of 0 on axes the test has not moved.
    /// </summary>
    public class ACSDeviceTests
    {
        /// <summary>
        /// Axis values are cast from plain integers. Other axes (2, 3, 7, 8, 9) are cast inline
        /// where a test needs them.
        /// </summary>
        private static readonly Axis A0 = (Axis)0;
        private static readonly Axis A1 = (Axis)1;
        /// <summary>
        /// Passed where a variable belongs to no program buffer. Test 501-503 shows that a variable
        /// written in a buffer is not visible this way.
        /// </summary>
        private const ProgramBuffer NoBuffer = ProgramBuffer.ACSC_NONE;

        /// <summary>
        /// Enables each axis and sets its velocity to 10000, asserting that both succeed. Moves
        /// need an enabled axis, as the refused-move test shows for the axis it leaves disabled.
        /// </summary>
        private static ACSDevice ConnectEnabled(params Axis[] axes)
        {
            var acs = Connect();
            foreach (var axis in axes)
            {
                Assert.True(acs.SetMotorEnable(axis, true));
                Assert.True(acs.SetVelocity(axis, 10000));
            }
            return acs;
        }

        // 1. Connect and disconnect

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Activation_connects_once(bool simulation)
        {
            // Built directly with a config instead of through Connect, so the test can pass its
            // own simulation flag and check Activate itself.
            var acs = new ACSDevice(simulation) { DeviceId = "ACS", Config = new ACSDeviceConfig() };

            Assert.Equal(0, acs.Activate());
            Assert.True(acs.IsActivated);
            Assert.True(acs.IsConnected);
            Assert.Equal(simulation, acs.IsSimul);
            // A second Activate on an already active device still returns 0 and keeps the
            // connection, so activating twice is harmless.
            Assert.Equal(0, acs.Activate());
            Assert.True(acs.IsConnected);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void Deactivation_closes_only_an_Ethernet_connection(bool simulation, bool stillConnected)
        {
            // After Deactivate, IsActivated is false in both modes, but the test expects a
            // simulated device to stay connected while an Ethernet one disconnects.
            var acs = Connect(simulation);

            Assert.Equal(0, acs.Deactivate());

            Assert.False(acs.IsActivated);
            Assert.Equal(stillConnected, acs.IsConnected);
        }

        [Fact]
        public void Simulation_set_in_the_config_wins_over_the_constructor()
        {
            // The constructor asks for a real connection, but the config sets IsSimul and the
            // device ends up simulated.
            var acs = new ACSDevice(false) { Config = new ACSDeviceConfig { IsSimul = true } };

            Assert.Equal(0, acs.Activate());
            Assert.True(acs.IsSimul);
        }

        [Fact]
        public void A_failed_open_returns_the_open_error()
        {
            // A null ConnConfig makes opening fail. Activate returns -4000000 and leaves both
            // IsActivated and IsConnected false.
            var acs = new ACSDevice(false) { Config = new ACSDeviceConfig { ConnConfig = null } };

            Assert.Equal(-4000000, acs.Activate());
            Assert.False(acs.IsActivated);
            Assert.False(acs.IsConnected);
        }

        // 3. Point moves

        [Fact]
        public void Point_moves_arrive_where_asked()
        {
            var acs = ConnectEnabled(A0, A1);

            Assert.Equal(0, acs.MoveABS(A0, 10));
            WaitUntil(() => !acs.IsMoving(A0));
            Assert.Equal(10, acs.ReadMotorPosition(A0));

            // MoveINC is relative: from 10, a step of +5 reaches 15.
            Assert.Equal(0, acs.MoveINC(A0, 5));
            WaitUntil(() => !acs.IsMoving(A0));
            Assert.Equal(15, acs.ReadMotorPosition(A0));

            // MoveMABS takes the motors and one target per motor in the same order, so X goes to 3
            // and Y to 4.
            var motors = new[] { new ACSMotor("X", acs, 0, 0), new ACSMotor("Y", acs, 1, 1) };
            Assert.Equal(0, acs.MoveMABS(motors, new[] { 3.0, 4.0 }));
            WaitUntil(() => !acs.IsMoving(A0) && !acs.IsMoving(A1));
            Assert.Equal(3, acs.ReadMotorPosition(A0));
            Assert.Equal(4, acs.ReadMotorPosition(A1));
        }

        [Fact]
        public void A_move_the_controller_refuses_returns_the_move_error()
        {
            // Only A0 is enabled, so every move that involves A1 is refused.
            var acs = ConnectEnabled(A0);
            var motors = new[] { new ACSMotor("X", acs, 0, 0), new ACSMotor("Y", acs, 1, 1) };

            // A refused single-axis move returns -3000000 while the refused MoveMABS returns -1.
            // A0 still reads 0 afterwards, so the refused multi-axis move did not move the enabled
            // axis either.
            Assert.Equal(-3000000, acs.MoveABS(A1, 10));
            Assert.Equal(-3000000, acs.MoveINC(A1, 10));
            Assert.Equal(-1, acs.MoveMABS(motors, new[] { 3.0, 4.0 }));
            Assert.Equal(0, acs.ReadMotorPosition(A0));
        }

        // 4. Motor enable

        [Fact]
        public void Motor_enable_switches_the_enable_state()
        {
            // The enable state is checked through the ACSC_MST_ENABLE bit of the motor state, not
            // only through the setter's return value.
            var acs = Connect();

            Assert.True(acs.SetMotorEnable(A0, true));
            Assert.True(acs.SetMotorEnable(A1, true));
            Assert.True((acs.GetMotorState(A0) & MotorStates.ACSC_MST_ENABLE) != 0);

            Assert.True(acs.SetMotorEnable(A0, false));
            Assert.Equal((MotorStates)0, acs.GetMotorState(A0) & MotorStates.ACSC_MST_ENABLE);

            // SetMotorDisableAll also clears enable on A1, which was still enabled at this point.
            acs.SetMotorDisableAll();
            Assert.Equal((MotorStates)0, acs.GetMotorState(A1) & MotorStates.ACSC_MST_ENABLE);
            // Axis 8 is refused with false.
            Assert.False(acs.SetMotorEnable((Axis)8, true));
        }

        // 5. Program buffers

        [Fact]
        public void A_program_end_reaches_the_callback_once()
        {
            var acs = Connect();
            int ended = -1, calls = 0;

            // The callback receives the number of the buffer that ended, here 5. The test waits
            // for that value separately, after the buffer has stopped running.
            Assert.True(acs.RunBuffer((ProgramBuffer)5, "HOME", b => { ended = b; calls++; }));
            Assert.True(acs.IsBufferRunning(5));
            WaitUntil(() => !acs.IsBufferRunning(5));
            WaitUntil(() => ended == 5);

            // A run without a label stores no new callback, and the old one was dropped.
            Assert.True(acs.RunBuffer((ProgramBuffer)6, "", b => calls += 10));
            WaitUntil(() => !acs.IsBufferRunning(6));
            // calls stays at 1: the first callback ran exactly once, and the run of buffer 6 added
            // nothing.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void StopBuffer_clears_the_running_flag()
        {
            var acs = Connect();
            // Buffers 1 to 3 run with labels but without callbacks.
            acs.RunBuffer((ProgramBuffer)1, "A");
            acs.RunBuffer((ProgramBuffer)2, "B");
            acs.RunBuffer((ProgramBuffer)3, "C");

            // StopBuffer has two overloads: one takes a single ProgramBuffer, the other takes
            // several buffer numbers.
            acs.StopBuffer((ProgramBuffer)1);
            acs.StopBuffer(2, 3);

            Assert.False(acs.IsBufferRunning(1));
            Assert.False(acs.IsBufferRunning(2));
            Assert.False(acs.IsBufferRunning(3));
        }

        [Fact]
        public void RunBuffer_fails_in_simulation_before_activation_and_for_a_missing_buffer()
        {
            // RunBuffer is expected to return false in three cases: a simulated controller, a
            // device that was never activated, and buffer 64, which is out of range.
            Assert.False(Connect(simulation: true).RunBuffer((ProgramBuffer)0, "A"));
            Assert.False(new ACSDevice(false).RunBuffer((ProgramBuffer)0, "A"));
            Assert.False(Connect().RunBuffer((ProgramBuffer)64, "A"));
        }

        [Fact]
        public void LoadBuffersFromFile_reads_the_file()
        {
            var acs = Connect();
            // The temp file holds a #0 header line followed by STOP. Once the file is deleted, the
            // same call throws ACSException, so a missing file surfaces as an exception rather
            // than as a return value.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "#0\nSTOP\n");

            acs.LoadBuffersFromFile(path);
            File.Delete(path);

            Assert.Throws<ACSException>(() => acs.LoadBuffersFromFile(path));
        }

        // 6. Stops

        [Fact]
        public void Halt_kill_and_stopJog_stop_the_axes_where_they_are()
        {
            // A0 is slowed to velocity 1 before all four axes jog at 1.0.
            var acs = ConnectEnabled(A0, A1, (Axis)2, (Axis)3);
            acs.SetVelocity(A0, 1);
            for (int i = 0; i < 4; i++) acs.Jog((Axis)i, 1.0);

            acs.SetHalt(A0);
            // The position is read right after the halt, and 20 ms later it must be unchanged: the
            // test expects no further travel after the halt.
            double stopped = acs.ReadMotorPosition(A0);
            // SetHalt also accepts a plain axis number. Axes 2 and 3 are stopped with kill and
            // stopJogMove, and all four axes must then report not moving.
            acs.SetHalt(1);
            acs.SetKill((Axis)2);
            acs.stopJogMove((Axis)3);
            Thread.Sleep(20);

            Assert.Equal(stopped, acs.ReadMotorPosition(A0));
            for (int i = 0; i < 4; i++) Assert.False(acs.IsMoving((Axis)i));
        }

        [Fact]
        public void SetHaltAll_stops_every_axis()
        {
            // Axes 0 and 7 jog in opposite directions. A single SetHaltAll call stops both, and
            // the check follows with no wait.
            var acs = ConnectEnabled(A0, (Axis)7);
            acs.Jog(A0, 1.0);
            acs.Jog((Axis)7, -1.0);

            acs.SetHaltAll();

            Assert.False(acs.IsMoving(A0));
            Assert.False(acs.IsMoving((Axis)7));
        }

        // 7. Positions

        [Fact]
        public void Positions_are_read_and_set()
        {
            var acs = Connect();

            // SetCurrentPosition redefines the reported position without moving the axis, so A1
            // reads back 12.5.
            Assert.True(acs.SetCurrentPosition(A1, 12.5));
            Assert.Equal(12.5, acs.ReadMotorPosition(A1));

            var all = new double[3];
            // Fills the passed array by axis index. With three elements it receives axes 0 to 2:
            // 0, 12.5 and 0.
            acs.readACSAxisCurrentPositionAll(ref all);
            Assert.Equal(new[] { 0, 12.5, 0 }, all);

            // Axis 9 is refused, and a device that was never activated reads position 0.
            Assert.False(acs.SetCurrentPosition((Axis)9, 1));
            Assert.Equal(0, new ACSDevice(false).ReadMotorPosition(A1));
        }

        [Fact]
        public void SetZeroPosition_stops_the_buffer_of_the_same_number_first()
        {
            var acs = Connect();
            // Axis 2 is at 7 while buffer 2 runs. After SetZeroPosition, buffer 2 is stopped and
            // the position is 0.
            acs.SetCurrentPosition((Axis)2, 7);
            acs.RunBuffer((ProgramBuffer)2, "HOME");

            acs.SetZeroPosition((Axis)2);

            Assert.False(acs.IsBufferRunning(2));
            Assert.Equal(0, acs.ReadMotorPosition((Axis)2));
        }

        // 8. Motion profile

        [Fact]
        public void Profile_setters_answer_whether_the_value_reads_back()
        {
            var acs = Connect();

            // Each setter returns true when its value reads back: 250, 2500, 2400, 9000 and 25000
            // come back from the matching getters.
            Assert.True(acs.SetVelocity(A0, 250));
            Assert.True(acs.setAcceleration(A0, 2500));
            Assert.True(acs.SetDeceleration(A0, 2400));
            Assert.True(acs.SetKillDeceleration(A0, 9000));
            Assert.True(acs.setJerk(A0, 25000));
            Assert.Equal(250, acs.GetVelocity(A0));
            Assert.Equal(2500, acs.GetAcceleration(A0));
            Assert.Equal(2400, acs.GetDeceleration(A0));
            Assert.Equal(9000, acs.GetKillDeceleration(A0));
            Assert.Equal(25000, acs.GetJerk(A0));

            // The Imm setters are checked the same way on A1.
            Assert.True(acs.SetVelocityImm(A1, 30));
            Assert.True(acs.SetAccelerationImm(A1, 300));
            Assert.True(acs.SetDecelerationImm(A1, 310));
            Assert.True(acs.SetJerkImm(A1, 3000));
            Assert.Equal(30, acs.GetVelocity(A1));
            Assert.Equal(300, acs.GetAcceleration(A1));
            Assert.Equal(310, acs.GetDeceleration(A1));
            Assert.Equal(3000, acs.GetJerk(A1));

            // The typed setters write the controller's own per-axis variable.
            Assert.Equal(250.0, acs.ReadVariable("VEL", NoBuffer, 0, 0));
        }

        [Fact]
        public void Profile_calls_before_activation_give_their_inactive_values()
        {
            // On a device that was never activated, setters return false, the velocity and jerk
            // getters return -1 and feedback velocity returns 0.
            var acs = new ACSDevice(false);

            Assert.False(acs.SetVelocity(A0, 1));
            Assert.False(acs.setAcceleration(A0, 1));
            Assert.False(acs.SetDecelerationImm(A0, 1));
            Assert.Equal(-1, acs.GetVelocity(A0));
            Assert.Equal(-1, acs.GetJerk(A0));
            Assert.Equal(0, acs.GetFeedbackVelocity(A0));
        }

        // 9. Jog

        [Fact]
        public void Jog_by_direction_and_by_signed_velocity()
        {
            // A0 jogs by direction at its set velocity of 40, so its feedback velocity is -40,
            // then 40 with direction 0. A1 jogs with a signed velocity of -7.5 and is below 0
            // after 20 ms.
            var acs = ConnectEnabled(A0, A1);
            acs.SetVelocity(A0, 40);

            Assert.Equal(0, acs.Jog(A0, GlobalDirection.ACSC_NEGATIVE_DIRECTION));
            Assert.Equal(-40, acs.GetFeedbackVelocity(A0));
            Assert.Equal(0, acs.Jog(A0, (GlobalDirection)0));
            Assert.Equal(40, acs.GetFeedbackVelocity(A0));

            Assert.Equal(0, acs.Jog(A1, -7.5));
            Assert.Equal(-7.5, acs.GetFeedbackVelocity(A1));
            Thread.Sleep(20);
            Assert.True(acs.ReadMotorPosition(A1) < 0);
        }

        [Fact]
        public void Jog_fails_before_activation_and_on_a_disabled_axis()
        {
            // Before activation, both overloads return -1000000. Once connected but with the axis
            // not enabled, the velocity overload returns -3000000 while the direction overload
            // still returns -1000000.
            Assert.Equal(-1000000, new ACSDevice(false).Jog(A0, 1.0));
            Assert.Equal(-1000000, new ACSDevice(false).Jog(A0, GlobalDirection.ACSC_NEGATIVE_DIRECTION));
            Assert.Equal(-3000000, Connect().Jog(A0, 1.0));
            Assert.Equal(-1000000, Connect().Jog(A0, GlobalDirection.ACSC_NEGATIVE_DIRECTION));
        }

        // 10. State and faults

        [Fact]
        public void Reaching_a_soft_limit_faults_the_axis_until_cleared()
        {
            var acs = ConnectEnabled(A0);
            // SRLIMIT element 0 is set to 5. GetMotorSoftLimit then answers 4.9, which is 0.1
            // inside the limit, compared to nine decimal places.
            Assert.True(acs.WriteVariable("SRLIMIT", 5.0, NoBuffer, 0, 0));
            Assert.Equal(4.9, acs.GetMotorSoftLimit(A0, true), 9);

            // A jog at 1000 stops at exactly 5 and in position. Only the positive soft-limit flag
            // is set, and the fault is ACSC_SAFETY_SRL.
            acs.Jog(A0, 1000.0);
            WaitUntil(() => !acs.IsMoving(A0));

            Assert.Equal(5, acs.ReadMotorPosition(A0));
            Assert.True(acs.ReadInposition(A0));
            Assert.True(acs.IsSPLimit(A0));
            Assert.False(acs.IsSNLimit(A0));
            Assert.False(acs.IsHPLimit(A0));
            Assert.False(acs.IsHNLimit(A0));
            Assert.Equal(SafetyControlMasks.ACSC_SAFETY_SRL, acs.GetFault(A0));
            // The alarm code is nonzero and its description contains "limit". ClearAlam resets
            // both the code and the flag.
            int code = acs.GetMotorAlarmCode(A0);
            Assert.NotEqual(0, code);
            Assert.Contains("limit", acs.GetMotorAlarmDesc(code));

            acs.ClearAlam(A0);

            Assert.Equal(0, acs.GetMotorAlarmCode(A0));
            Assert.False(acs.IsSPLimit(A0));
        }

        [Fact]
        public void The_left_soft_limit_is_read_inward_and_trips_the_negative_side()
        {
            var acs = ConnectEnabled(A1);
            // SLLIMIT of -100 on A1 reads back as -99.9, again 0.1 inward. A negative jog stops at
            // -100 with only the negative flag set.
            acs.WriteVariable("SLLIMIT", -100.0, NoBuffer, 1, 1);

            Assert.Equal(-99.9, acs.GetMotorSoftLimit(A1, false), 9);
            acs.Jog(A1, -100000.0);
            WaitUntil(() => !acs.IsMoving(A1));

            Assert.True(acs.IsSNLimit(A1));
            Assert.False(acs.IsSPLimit(A1));
            Assert.Equal(-100, acs.ReadMotorPosition(A1));
        }

        [Fact]
        public void State_reads_report_moving_and_in_position()
        {
            var acs = ConnectEnabled(A0);
            // With velocity and acceleration both 1, the state read straight after MoveABS holds
            // enable, move and acc, and the axis is not in position.
            acs.SetVelocity(A0, 1);
            acs.setAcceleration(A0, 1);

            acs.MoveABS(A0, 100);

            var state = acs.GetMotorState(A0);
            Assert.Equal(MotorStates.ACSC_MST_ENABLE | MotorStates.ACSC_MST_MOVE | MotorStates.ACSC_MST_ACC, state);
            Assert.False(acs.ReadInposition(A0));
        }

        [Fact]
        public void State_and_fault_reads_before_activation_give_their_inactive_values()
        {
            // On a device that was never activated: state 0, alarm code -1000000, fault 0, limit
            // flags false and soft limit NaN. Axis 8 gives NaN even on a connected device.
            var acs = new ACSDevice(false);

            Assert.Equal((MotorStates)0, acs.GetMotorState(A0));
            Assert.Equal(-1000000, acs.GetMotorAlarmCode(A0));
            Assert.Equal((SafetyControlMasks)0, acs.GetFault(A0));
            Assert.False(acs.IsSPLimit(A0));
            Assert.True(double.IsNaN(acs.GetMotorSoftLimit(A0, true)));
            Assert.True(double.IsNaN(Connect().GetMotorSoftLimit((Axis)8, false)));
        }

        // 11. IO

        [Fact]
        public void Digital_IO_reads_the_words_and_writes_the_outputs()
        {
            var acs = Connect();
            // Input port 1 is set to 5 (0b101), so bit 0 reads 1, bit 1 reads 0 and the whole port
            // reads 5.
            Assert.True(acs.WriteVariable("IN", 5, NoBuffer, 1, 1));

            Assert.Equal(1, acs.GetInput(1, 0));
            Assert.Equal(0, acs.GetInput(1, 1));
            Assert.Equal(5, acs.GetInputPort(1));

            // Setting bit 3 of port 2 gives port value 8. Writing 0x11 and then clearing bit 0
            // leaves 0x10, so a single-bit write keeps the other bits.
            Assert.True(acs.SetOutput(2, 3, 1));
            Assert.Equal(1, acs.GetOutput(2, 3));
            Assert.Equal(8, acs.GetOutputPort(2));
            Assert.True(acs.SetOutputPort(2, 0x11));
            Assert.Equal(0x11, acs.GetOutputPort(2));
            Assert.True(acs.SetOutput(2, 0, 0));
            Assert.Equal(0x10, acs.GetOutputPort(2));

            // SetOutputAsync returns a handle. GetResult(block, 100) returns 0 on the first call
            // and null on the second, and port 3 then holds 2 (bit 1).
            var block = acs.SetOutputAsync(3, 1, 1);
            Assert.Equal(0, acs.GetResult(block, 100));
            Assert.Equal(2, acs.GetOutputPort(3));
            Assert.Null(acs.GetResult(block, 100));

            // Port 99 gives -1 on read and false on write.
            Assert.Equal(-1, acs.GetInput(99, 0));
            Assert.False(acs.SetOutput(99, 0, 1));
        }

        [Fact]
        public void Analog_and_extended_IO()
        {
            var acs = Connect();
            // AIN element 0 and EXTIN element 1 are written as plain variables. EXTIN 6 (0b110)
            // makes bit 2 of extended port 1 read 1.
            acs.WriteVariable("AIN", 2.5, NoBuffer, 0, 0);
            acs.WriteVariable("EXTIN", 6, NoBuffer, 1, 1);

            Assert.Equal(2.5, acs.GetAnalogInputNT(0));
            Assert.True(acs.SetAnalogOutputNT(1, -3.25));
            Assert.Equal(-3.25, acs.GetAnalogOutputNT(1));

            Assert.Equal(6, acs.GetExtInputPort(1));
            Assert.Equal(1, acs.GetExtInput(1, 2));
            Assert.True(acs.SetExtOutput(0, 4, 1));
            Assert.Equal(1, acs.GetExtOutput(0, 4));
            Assert.True(acs.SetExtOutputPort(1, 9));
            Assert.Equal(9, acs.GetExtOutputPort(1));
            // An analog channel of 99 reads NaN.
            Assert.True(double.IsNaN(acs.GetAnalogInputNT(99)));
        }

        [Fact]
        public void IO_calls_before_activation_give_their_inactive_values()
        {
            // On a device that was never activated, every IO read answers -1 or NaN and every
            // write answers false. The async write carries Ret -1, and GetResult returns null.
            var acs = new ACSDevice(false);

            Assert.Equal(-1, acs.GetInput(0, 0));
            Assert.Equal(-1, acs.GetInputPort(0));
            Assert.Equal(-1, acs.GetOutput(0, 0));
            Assert.Equal(-1, acs.GetOutputPort(0));
            Assert.False(acs.SetOutput(0, 0, 1));
            Assert.False(acs.SetOutputPort(0, 1));
            Assert.Equal(-1, acs.SetOutputAsync(0, 0, 1).Ret);
            Assert.Null(acs.GetResult(default, 10));
            Assert.True(double.IsNaN(acs.GetAnalogInputNT(0)));
            Assert.True(double.IsNaN(acs.GetAnalogOutputNT(0)));
            Assert.False(acs.SetAnalogOutputNT(0, 1));
            Assert.Equal(-1, acs.GetExtInput(0, 0));
            Assert.Equal(-1, acs.GetExtInputPort(0));
            Assert.Equal(-1, acs.GetExtOutput(0, 0));
            Assert.Equal(-1, acs.GetExtOutputPort(0));
            Assert.False(acs.SetExtOutput(0, 0, 1));
            Assert.False(acs.SetExtOutputPort(0, 1));
        }

        // 12. Variables

        [Fact]
        public void Written_variables_read_back()
        {
            var acs = Connect();

            // Variables are created by writing them. WriteVariableInt with an index changes one
            // element, so ints becomes 1, 20, 3.
            Assert.True(acs.WriteVariableInt("count", 7));
            Assert.Equal(7, acs.ReadVariableInt("count"));
            Assert.True(acs.WriteVariableIntArr("ints", new[] { 1, 2, 3 }));
            Assert.True(acs.WriteVariableInt("ints", 20, 1));
            Assert.True(acs.ReadVariableInt("ints", out int one, 1));
            Assert.Equal(20, one);
            Assert.True(acs.ReadVariableIntArr("ints", out int[] ints));
            Assert.Equal(new[] { 1, 20, 3 }, ints);
            int[] byRef = null;
            // Starting from a null array, the call fills byRef with elements 1 to 2, which are 20
            // and 3.
            Assert.True(acs.ReadVariableIntArrRef("ints", ref byRef, NoBuffer, 1, 2));
            Assert.Equal(new[] { 20, 3 }, byRef);

            Assert.True(acs.WriteRealVariable("gain", 1.5));
            Assert.True(acs.ReadVariableReal("gain", out double gain));
            Assert.Equal(1.5, gain);
            Assert.True(acs.WriteRealVariableArr("reals", new[] { 0.5, 1.5 }));
            Assert.True(acs.ReadVariableRealArr("reals", out double[] reals));
            Assert.Equal(new[] { 0.5, 1.5 }, reals);

            Assert.True(acs.WriteRealMatrixVariable("rm", new double[,] { { 1, 2 }, { 3, 4 } }));
            // The second write covers rows 0 to 1 of column 1 only, replacing 2 and 4 with 9 and
            // 8.
            Assert.True(acs.WriteRealMatrixVariable("rm", new double[,] { { 9 }, { 8 } }, NoBuffer, 0, 1, 1, 1));
            Assert.True(acs.ReadVariableRealMatrix("rm", out double[,] rm));
            Assert.Equal(new double[,] { { 1, 9 }, { 3, 8 } }, rm);
            Assert.True(acs.WriteIntMatrixVariable("im", new int[,] { { 1, 2, 3 }, { 4, 5, 6 } }));
            // Reading rows 0 to 1 and columns 1 to 2 of the 2x3 matrix gives 2, 3 and 5, 6.
            Assert.True(acs.ReadVariableIntMatrix("im", out int[,] im, NoBuffer, 0, 1, 1, 2));
            Assert.Equal(new int[,] { { 2, 3 }, { 5, 6 } }, im);

            // A variable written in buffer 2 reads back there, but reads as null without a buffer.
            Assert.True(acs.WriteVariable("local", 4, (ProgramBuffer)2));
            Assert.Equal(4, acs.ReadVariable("local", (ProgramBuffer)2));
            Assert.Null(acs.ReadVariable("local"));
        }

        [Fact]
        public void Variable_reads_of_the_wrong_type_or_that_fail_answer_false_0_or_null()
        {
            var acs = Connect();
            acs.WriteRealVariable("gain", 1.5);
            acs.WriteRealMatrixVariable("rm", new double[,] { { 1, 2 }, { 3, 4 } });

            // The plain int reader returns 0 for a real variable. The out overloads return false,
            // and the array overload also sets its output to null.
            Assert.Equal(0, acs.ReadVariableInt("gain"));
            Assert.False(acs.ReadVariableInt("gain", out _));
            Assert.False(acs.ReadVariableIntArr("gain", out int[] ints));
            Assert.Null(ints);
            Assert.False(acs.ReadVariableReal("missing", out _));
            Assert.False(acs.ReadVariableRealArr("gain", out _));
            // One row of a matrix reads as an array, not as a matrix.
            Assert.False(acs.ReadVariableRealMatrix("rm", out _, NoBuffer, 0, 0, 0, 1));
            Assert.False(acs.ReadVariableIntMatrix("rm", out _));
            Assert.Null(acs.ReadVariable("missing"));
            // An index range ending at -1 reads as null, and the indexed 0 to 0 writes to gain and
            // reals return false.
            Assert.Null(acs.ReadVariable("VEL", NoBuffer, 0, -1));
            Assert.False(acs.WriteVariable("gain", 1.0, NoBuffer, 0, 0));
            Assert.False(acs.WriteRealVariableArr("reals", new[] { 1.0 }, NoBuffer, 0, 0));
        }

        [Fact]
        public void Variable_calls_in_simulation_and_before_activation()
        {
            // In simulation, ReadVariableInt answers 1 for any name and writes succeed, yet
            // ReadVariable returns null.
            var sim = Connect(simulation: true);
            Assert.Equal(1, sim.ReadVariableInt("anything"));
            Assert.True(sim.WriteVariableInt("anything", 5));
            Assert.Null(sim.ReadVariable("anything"));

            var acs = new ACSDevice(false);
            // Before activation, writes and out-reads return false and ReadVariable returns null.
            Assert.False(acs.WriteVariableInt("x", 1));
            Assert.False(acs.WriteRealVariable("x", 1.0));
            Assert.False(acs.WriteVariable("x", 1));
            Assert.False(acs.ReadVariableInt("x", out _));
            Assert.Null(acs.ReadVariable("x"));
        }

        // 13. Commands, reboot, overload; 14. overload of all axes

        [Fact]
        public void SendCMD_answers_whether_the_controller_replied()
        {
            var acs = Connect();

            // SendCMD returns true when a reply comes back. A device that was never activated
            // returns false.
            Assert.True(acs.SendCMD("?VEL(0)"));
            Assert.False(new ACSDevice(false).SendCMD("?VEL(0)"));
        }

        [Fact]
        public void ControllerReboot_returns_the_controller_to_power_up()
        {
            var acs = ConnectEnabled(A0);
            acs.WriteVariableInt("count", 7);

            // After the reboot the written variable is gone and A0 is no longer enabled.
            acs.ControllerReboot(1000);

            Assert.Null(acs.ReadVariable("count"));
            Assert.Equal((MotorStates)0, acs.GetMotorState(A0) & MotorStates.ACSC_MST_ENABLE);
        }

        [Fact]
        public void Current_overload_is_the_axis_RMS()
        {
            var acs = Connect();
            // RMS elements 0 to 2 are written directly, so A1's overload reads 20.5. The fourth
            // array slot stays 0, and axis 8 also reads 0.
            acs.WriteRealVariableArr("RMS", new[] { 10.0, 20.5, 30.0 }, NoBuffer, 0, 2);

            Assert.Equal(20.5, acs.GetAxisCurrentOverload(A1));
            var all = new double[4];
            acs.readACSAxisCurrentOverloadAll(ref all);
            Assert.Equal(new[] { 10.0, 20.5, 30.0, 0 }, all);
            Assert.Equal(0, acs.GetAxisCurrentOverload((Axis)8));
        }
    }

    /// <summary>
    /// DisableParallelization keeps xUnit from running this collection at the same time as any
    /// other test collection.
    /// </summary>
    [CollectionDefinition(nameof(ConnectionList), DisableParallelization = true)]
    public class ConnectionList
    {
    }

    /// <summary>The connection list is process-wide, so this runs apart from the other tests.</summary>
    [Collection(nameof(ConnectionList))]
    public class TerminateConnectionTests
    {
        [Fact]
        public void UseTerminateUMD_closes_the_other_connections_first()
        {
            // other is checked before acs.Activate, so constructing a device with useTerminateUMD
            // already closes the other connection. Activate then connects the new device.
            var other = Controller.Connect();
            var acs = new ACSDevice(false, useTerminateUMD: true) { Config = new ACSDeviceConfig() };

            Assert.False(other.IsConnected);
            Assert.Equal(0, acs.Activate());
            Assert.True(acs.IsConnected);
        }
    }
}
