/*
 * Exercises ACSMotor against an activated ACSDevice through its public methods, checking return
 * codes and what the controller reports after each call. Most tests begin with Start, which
 * connects, builds the motor on one axis, activates it, switches the servo on and sets target
 * speed 5000, in that order. Moves are awaited with WaitStopped, which polls IsMoving until it
 * turns false or the wait times out. The return codes checked are 0 for success, -1 for a target
 * outside the move range, -1000000 when a buffer or soft limit cannot be used, -3000000 when the
 * controller refuses a setting and -4000000 when the controller is not active. The only state
 * shared between tests is the static ApplicationExt.IsSimulation flag, which one test sets and
 * then restores.
 */
using System.Threading;
using ACS.SPiiPlusNET;
using Aurora.Api;
using Xunit;
using static AuroraACS.Tests.Controller;

namespace AuroraACS.Tests
{
    public class ACSMotorTests
    {
        /// <summary>
        /// Used as the buffer argument of WriteVariable, together with the index pair 2, 2, so that
        /// only element 2 of an axis-indexed controller variable is written, which is the axis
        /// Start uses by default.
        /// </summary>
        private const ProgramBuffer NoBuffer = ProgramBuffer.ACSC_NONE;

        /// <summary>The controller and one axis, activated in the host's order; the axis fast and, outside simulation, switched on.</summary>
        private static (ACSDevice Acs, ACSMotor Motor) Start(bool simulation = false, ACSMotorConfig config = null, int axis = 2)
        {
            var acs = Connect(simulation);
            // The buffer number and the axis number both take the axis value, so Home and
            // RunBuffer run the program buffer whose number equals the axis. A null config is
            // replaced by a default one named after the motor.
            var motor = new ACSMotor("MotorX", acs, bufferNo: axis, axisNo: axis, axisName: "X") { Config = config ?? new ACSMotorConfig("MotorX") };
            // Activate must return 0 before ServoOn and SetTargetSPD are called. The high target
            // speed of 5000 lets the moves in later tests finish well inside the polling timeout.
            Assert.Equal(0, motor.Activate());
            motor.ServoOn(true);
            Assert.Equal(0, motor.SetTargetSPD(5000));
            return (acs, motor);
        }

        /// <summary>
        /// WaitUntil checks the condition every 5 ms and fails the test once 3000 ms have passed.
        /// </summary>
        private static void WaitStopped(ACSMotor motor) => WaitUntil(() => !motor.IsMoving());

        // 1. Activate and deactivate

        [Fact]
        public void Activation_needs_the_controller_active()
        {
            // The device is never activated, so Activate on the motor returns -4000000 and
            // IsActivated stays false.
            var acs = new ACSDevice(false) { Config = new ACSDeviceConfig() };
            var motor = new ACSMotor("MotorX", acs, 0, 0) { Config = new ACSMotorConfig("MotorX") };

            Assert.Equal(-4000000, motor.Activate());
            Assert.False(motor.IsActivated);
        }

        [Fact]
        public void In_simulation_the_axis_moves_up_by_4_once_and_the_servo_is_on()
        {
            var acs = Connect(simulation: true);
            var motor = new ACSMotor("MotorX", acs, 1, 1) { Config = new ACSMotorConfig("MotorX") };

            // In simulation, activation adds 4 to the axis number (1 becomes 5) and switches the
            // servo on without any ServoOn call. The enable bit is read directly from the device
            // to confirm this.
            Assert.Equal(0, motor.Activate());

            Assert.Equal((Axis)5, motor.AxisNo);
            Assert.True(motor.IsSimul);
            Assert.True(motor.IsServoOn());
            Assert.True((acs.GetMotorState((Axis)5) & MotorStates.ACSC_MST_ENABLE) != 0);

            motor.Deactivate();
            // Activating a second time after Deactivate still gives axis 5 and not 9, so the shift
            // of 4 is applied only once.
            Assert.Equal(0, motor.Activate());
            Assert.Equal((Axis)5, motor.AxisNo);
        }

        [Fact]
        public void Deactivation_clears_IsInit()
        {
            var (_, motor) = Start();
            Assert.Equal(0, motor.Init());
            Assert.True(motor.IsInit);

            // Deactivate resets both IsInit and IsActivated, so a reactivated axis has to be
            // initialised again.
            Assert.Equal(0, motor.Deactivate());

            Assert.False(motor.IsInit);
            Assert.False(motor.IsActivated);
        }

        // 2. Servo

        [Fact]
        public void ServoOn_switches_the_axis()
        {
            var (_, motor) = Start();
            Assert.True(motor.IsServoOn());

            motor.ServoOn(false);

            Assert.False(motor.IsServoOn());
        }

        // 3. Target and move

        [Fact]
        public void Move_goes_to_the_absolute_or_relative_target()
        {
            var (_, motor) = Start();

            motor.SetTargetPos(100);
            Assert.Equal(0, motor.Move());
            WaitStopped(motor);
            Assert.Equal(100, motor.GetActualPos());
            Assert.Equal(100, motor.GetReferencePosition());
            // A target of 100 counts as reached but 100.2 does not, so the reached-position
            // tolerance is smaller than 0.2.
            Assert.True(motor.IsReachedTargetPosition(100));
            Assert.False(motor.IsReachedTargetPosition(100.2));

            // An INC target is added to the current target, so 100 + (-30) = 70, and GetTargetPos
            // reports the resulting absolute value.
            motor.SetTargetPos(-30, TargetPosType.INC);
            Assert.Equal(70, motor.GetTargetPos());
            Assert.False(motor.IsTargetPosLimit());
            Assert.Equal(0, motor.Move());
            WaitStopped(motor);
            Assert.Equal(70, motor.GetActualPos());

            // DoMove(2000) returns 0 and leaves 2000 as the target speed.
            Assert.Equal(0, motor.DoMove(2000));
            Assert.Equal(2000, motor.GetTargetSPD());
        }

        [Fact]
        public void A_target_outside_the_move_range_is_refused()
        {
            var (_, motor) = Start();
            motor.SetTargetPos(20);
            motor.Move();
            WaitStopped(motor);

            // The default move range is 0 to 1800. From 20, an INC step of -30 gives -10, which
            // lies below the minimum, and 1800.5 lies just above the maximum. Move returns -1 in
            // both cases without starting any motion, so the position stays at 20.
            motor.SetTargetPos(-30, TargetPosType.INC);
            Assert.True(motor.IsTargetPosLimit());
            Assert.Equal(-1, motor.Move());
            motor.SetTargetPos(1800.5);
            Assert.Equal(-1, motor.Move());

            Assert.False(motor.IsMoving());
            Assert.Equal(20, motor.GetActualPos());
        }

        [Fact]
        public void Limits_come_from_the_config()
        {
            var (_, motor) = Start();

            Range2<double> pos = motor.GetPosLimit();
            Range<double> vel = motor.GetVelLimit();

            // These are the default ACSMotorConfig ranges: 0 to 1800 for position and 0 to 500 for
            // velocity.
            Assert.Equal((0d, 1800d), (pos.Min, pos.Max));
            Assert.Equal((0d, 500d), (vel.Min, vel.Max));
        }

        [Fact]
        public void Limit_queries_of_an_inactive_axis()
        {
            // The motor is never activated. Its target counts as out of limit, GetPosLimit gives
            // null, IsReachedTargetPosition is false and SetJerkImm fails.
            var motor = new ACSMotor("MotorX", Connect(), 0, 0) { Config = new ACSMotorConfig("MotorX") };

            Assert.True(motor.IsTargetPosLimit());
            Assert.Null(motor.GetPosLimit());
            Assert.False(motor.IsReachedTargetPosition(0));
            Assert.False(motor.SetJerkImm(100));
        }

        [Fact]
        public void IsReachedTargetPosition_is_always_true_in_host_simulation()
        {
            var (_, motor) = Start();
            // The static flag is reset in finally so that later tests see the normal
            // reached-position check. A target of 500 is never moved to, so the true result comes
            // from the flag alone.
            Aurora.ApplicationExt.IsSimulation = true;
            try
            {
                Assert.True(motor.IsReachedTargetPosition(500));
            }
            finally
            {
                Aurora.ApplicationExt.IsSimulation = false;
            }
        }

        [Fact]
        public void JogIncrement_moves_by_the_increment_and_answers_the_move_result()
        {
            var (_, motor) = Start();

            // The increment is relative to the start position of 0, so the axis ends at 12.5. The
            // speed argument stays as the target speed afterwards.
            Assert.Equal(0, motor.JogIncrement(12.5, 4000));
            WaitStopped(motor);

            Assert.Equal(12.5, motor.GetActualPos());
            Assert.Equal(4000, motor.GetTargetSPD());
        }

        // 4. Jog

        [Fact]
        public void Jog_uses_the_given_or_configured_speeds()
        {
            var (_, motor) = Start();

            // The sign of the feedback velocity follows the direction, so -1 at speed 42 reads
            // -42. The presets map H to 500 and L to 100.
            Assert.Equal(0, motor.Jog(-1, 42));
            Assert.Equal(-42, motor.GetFeedbackVelocity());
            Assert.Equal(0, motor.Jog(JogDirection.plus, Speed.H));
            Assert.Equal(500, motor.GetFeedbackVelocity());
            motor.Jog(JogDirection.minus, Speed.L);
            Assert.Equal(-100, motor.GetFeedbackVelocity());

            // A jog without a speed uses the current jog speed: 300 before SetJogSPD is called,
            // then 100 after L and 500 after H.
            motor.Jog(1);
            Assert.Equal(300, motor.GetFeedbackVelocity());
            motor.SetJogSPD(eJogSpeed.L);
            motor.Jog(1);
            Assert.Equal(100, motor.GetFeedbackVelocity());
            motor.SetJogSPD(eJogSpeed.H);
            motor.Jog(-1);
            Assert.Equal(-500, motor.GetFeedbackVelocity());

            // StopJog brings the reported velocity to 0 at once, without waiting for the axis to
            // stop.
            Assert.Equal(0, motor.StopJog());
            Assert.False(motor.IsMoving());
            Assert.Equal(0, motor.GetFeedbackVelocity());
        }

        // 5. MoveToSWLimit

        [Fact]
        public void MoveToSWLimit_goes_to_the_move_range_end_in_simulation()
        {
            // In simulation the axis moves to the end of MoveRange, here 50. The high jog speed
            // keeps the wait short.
            var config = new ACSMotorConfig("MotorX") { MoveRange = (0d, 50d), HighJogSpeed = 5000 };
            var (_, motor) = Start(simulation: true, config);

            Assert.Equal(0, motor.MoveToSWLimit(JogDirection.plus, Speed.H));
            WaitStopped(motor);

            Assert.Equal(50, motor.GetActualPos());
        }

        [Fact]
        public void MoveToSWLimit_stops_inside_the_controller_soft_limit_with_the_speed_profile()
        {
            var config = new ACSMotorConfig("MotorX") { LowJogSpeed = 3000, LowMoveAcc = 700 };
            var (acs, motor) = Start(config: config);
            // The right soft limit of axis 2 is set to 20. MoveToSWLimit stops 0.1 inside it, at
            // 19.9 to 9 decimal places, so the positive soft-limit flag is not raised.
            acs.WriteVariable("SRLIMIT", 20.0, NoBuffer, 2, 2);

            Assert.Equal(0, motor.MoveToSWLimit(JogDirection.plus, Speed.L));
            WaitStopped(motor);

            Assert.Equal(19.9, motor.GetActualPos(), 9);
            Assert.False(motor.IsSPLimit());
            // The profile comes from the config: speed from LowJogSpeed (3000), acceleration and
            // deceleration from LowMoveAcc (700), and jerk at ten times the acceleration (7000).
            Assert.Equal(3000, motor.GetTargetSPD());
            Assert.Equal(700, motor.GetAcceleration());
            Assert.Equal(700, motor.GetDeceleration());
            Assert.Equal(7000, motor.GetJerk());
        }

        [Fact]
        public void MoveToSWLimit_does_not_move_when_the_soft_limit_cannot_be_read()
        {
            var (acs, motor) = Start();
            // The value is written without buffer or index arguments. After that, MoveToSWLimit
            // returns -1000000 and leaves the axis still.
            acs.WriteVariable("SLLIMIT", 5);

            Assert.Equal(-1000000, motor.MoveToSWLimit(JogDirection.minus, Speed.M));

            Assert.False(motor.IsMoving());
        }

        // 6. Homing and initialising

        [Fact]
        public void Home_in_simulation_zeroes_the_position()
        {
            var (acs, motor) = Start(simulation: true);
            // The position is moved away from 0 first, so that the zeroing done by Home can be
            // seen.
            acs.SetCurrentPosition(motor.AxisNo, 33);

            Assert.Equal(0, motor.Home());

            Assert.Equal(0, motor.GetActualPos());
            Assert.True(motor.IsHomeCompleted());
        }

        [Fact]
        public void Home_runs_the_axis_buffer_and_HomeStop_stops_it()
        {
            var (acs, motor) = Start();

            // Outside simulation, Home returns while the axis buffer is still running. HomeStop is
            // what stops that buffer.
            Assert.Equal(0, motor.Home());
            Assert.True(acs.IsBufferRunning(motor.BufferNo));

            Assert.Equal(0, motor.HomeStop());
            Assert.False(acs.IsBufferRunning(motor.BufferNo));
        }

        [Fact]
        public void Home_fails_when_the_buffer_cannot_run()
        {
            var acs = Connect();
            // The controller cannot run buffer 64, so Home fails with -1000000.
            var motor = new ACSMotor("MotorX", acs, bufferNo: 64, axisNo: 0) { Config = new ACSMotorConfig("MotorX") };
            motor.Activate();

            Assert.Equal(-1000000, motor.Home());
        }

        [Fact]
        public void Init_switches_the_servo_on_and_homes_in_simulation()
        {
            var (acs, motor) = Start(simulation: true);
            // The servo is switched off and the position set to 12 first, so that Init can be seen
            // both switching the servo on and zeroing the position.
            motor.ServoOn(false);
            acs.SetCurrentPosition(motor.AxisNo, 12);
            Assert.False(motor.IsInitiallized());

            Assert.Equal(0, motor.Init());

            Assert.True(motor.IsServoOn());
            Assert.Equal(0, motor.GetActualPos());
            Assert.True(motor.IsInitiallized());
        }

        [Fact]
        public void IsInitiallized_reads_the_controller_flag_outside_simulation()
        {
            var (acs, motor) = Start();
            motor.ServoOn(false);
            Assert.Equal(0, motor.Init());
            Assert.True(motor.IsServoOn());

            // The controller variable is named initComp_ followed by the axis name, and
            // IsInitiallized follows its value outside simulation.
            acs.WriteVariableInt("initComp_X", 0);
            Assert.False(motor.IsInitiallized());
            acs.WriteVariableInt("initComp_X", 1);
            Assert.True(motor.IsInitiallized());
        }

        // 7. Alarms, 8. status

        [Fact]
        public void A_soft_limit_raises_an_alarm_until_cleared()
        {
            var (acs, motor) = Start();
            // Element 2 of the left soft limit is set to -5. The negative jog below then runs into
            // this limit.
            acs.WriteVariable("SLLIMIT", -5.0, NoBuffer, 2, 2);
            Assert.False(motor.IsAlarm());
            Assert.Empty(motor.GetAlarm());

            motor.Jog(-1, 1000);
            WaitStopped(motor);

            Assert.True(motor.IsAlarm());
            Assert.True(motor.IsSNLimit());
            Assert.False(motor.IsSPLimit());
            Assert.False(motor.IsHPLimit());
            Assert.False(motor.IsHNLimit());
            // Only the negative soft-limit flag is set. GetAlarm holds exactly one message, and it
            // contains "limit".
            Assert.Contains("limit", Assert.Single(motor.GetAlarm()));

            Assert.Equal(0, motor.ClearAlarm());
            Assert.False(motor.IsAlarm());
        }

        [Fact]
        public void Status_follows_the_motion()
        {
            var (_, motor) = Start();
            // The low speed and low acceleration keep the move to 500 still accelerating when the
            // status is read straight after Move.
            motor.SetTargetSPD(10);
            motor.SetAcceleration(10);

            motor.SetTargetPos(500);
            motor.Move();

            Assert.True(motor.IsMoving());
            Assert.True(motor.IsAccelerating());
            Assert.False(motor.IsInpos());
            Assert.False(motor.ReadInposition());

            // Stop ends the motion at once, after which the axis reports in position.
            Assert.Equal(0, motor.Stop());

            Assert.False(motor.IsMoving());
            Assert.False(motor.IsAccelerating());
            Assert.True(motor.IsInpos());
            Assert.True(motor.ReadInposition());
        }

        // 9. Speeds and profile

        [Fact]
        public void Speed_presets_come_from_the_config()
        {
            var (_, motor) = Start();

            // Config presets: M gives a move velocity of 200, H an acceleration of 1000, L a
            // deceleration of 1000 and M a jerk of 10000.
            Assert.Equal(0, motor.SetMoveVelocityImm(Speed.M));
            Assert.Equal(200, motor.GetTargetSPD());
            Assert.Equal(0, motor.AccelerationImm(Speed.H));
            Assert.Equal(1000, motor.GetAcceleration());
            Assert.Equal(0, motor.DecelerationImm(Speed.L));
            Assert.Equal(1000, motor.GetDeceleration());
            Assert.True(motor.JerkImm(Speed.M));
            Assert.Equal(10000, motor.GetJerk());
        }

        [Fact]
        public void Profile_setters_reach_the_controller()
        {
            var (_, motor) = Start();

            Assert.Equal(0, motor.SetVelocityImm(123));
            Assert.Equal(123, motor.GetTargetSPD());
            // The non-Imm setters only have their return codes checked here. The values read back
            // are those of the Imm calls that follow them. The kill deceleration of 10000 is a
            // default that nothing in this test sets.
            Assert.Equal(0, motor.SetAcceleration(1500));
            Assert.Equal(0, motor.SetAccelerationImm(1600));
            Assert.Equal(1600, motor.GetAcceleration());
            Assert.Equal(0, motor.SetDeceleration(1700));
            Assert.Equal(0, motor.SetDecelerationImm(1800));
            Assert.Equal(1800, motor.GetDeceleration());
            Assert.True(motor.SetJerkImm(19000));
            Assert.Equal(19000, motor.GetJerk());
            Assert.Equal(10000, motor.GetKillDeceleration());
        }

        [Fact]
        public void Profile_setters_fail_when_the_controller_refuses()
        {
            var acs = Connect();
            var motor = new ACSMotor("MotorX", acs, 0, 0) { Config = new ACSMotorConfig("MotorX") };
            motor.Activate();
            // The motor was activated while the controller was active, and only then was the
            // controller deactivated. Every setter therefore reaches a refusing controller: the
            // int setters return -3000000 and SetJerkImm returns false.
            acs.Deactivate();

            Assert.Equal(-3000000, motor.SetTargetSPD(10));
            Assert.Equal(-3000000, motor.SetVelocityImm(10));
            Assert.Equal(-3000000, motor.SetAcceleration(10));
            Assert.Equal(-3000000, motor.SetAccelerationImm(10));
            Assert.Equal(-3000000, motor.SetDeceleration(10));
            Assert.Equal(-3000000, motor.SetDecelerationImm(10));
            Assert.False(motor.SetJerkImm(10));
        }

        [Fact]
        public void GetActualVel_cuts_the_fraction_and_gives_0_for_a_negative_reading()
        {
            var (_, motor) = Start();

            // Here GetActualVel follows the target speed: 12.7 is truncated to 12, and -3 is
            // reported as 0.
            motor.SetTargetSPD(12.7);
            Assert.Equal(12, motor.GetActualVel());
            motor.SetTargetSPD(-3);
            Assert.Equal(0, motor.GetActualVel());
        }

        // 10. Stops

        [Fact]
        public void Stops_halt_kill_or_halt_all()
        {
            var (acs, motor) = Start();
            // A second motor is set up on axis 3. EmergencyStop halts only the first motor's jog,
            // while DoStopAll stops both axes.
            var other = new ACSMotor("MotorY", acs, 3, 3) { Config = new ACSMotorConfig("MotorY") };
            other.Activate();
            other.ServoOn(true);

            motor.Jog(1, 10);
            Assert.Equal(0, motor.EmergencyStop());
            Assert.False(motor.IsMoving());

            motor.Jog(1, 10);
            other.Jog(-1, 10);
            Assert.Equal(0, motor.DoStopAll());
            Assert.False(motor.IsMoving());
            Assert.False(other.IsMoving());
        }

        // 11. Buffer and overload

        [Fact]
        public void RunBuffer_calls_back_with_the_axis_buffer()
        {
            var (acs, motor) = Start();
            // The value starts at -1 so that the wait ends only once the callback has passed in
            // the buffer number.
            int ended = -1;

            motor.RunBuffer("HOME", b => ended = b);

            WaitUntil(() => ended == motor.BufferNo);
            Assert.False(acs.IsBufferRunning(motor.BufferNo));
        }

        [Fact]
        public void GetCurrentOverload_reads_the_axis_RMS()
        {
            var (acs, motor) = Start();
            // GetCurrentOverload returns element 2 of RMS unchanged.
            acs.WriteVariable("RMS", 61.5, NoBuffer, 2, 2);

            Assert.Equal(61.5, motor.GetCurrentOverload());
        }
    }
}
