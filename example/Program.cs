// The start: the host's part, done by hand. It makes the configs, creates the controller, one axis
// and the IO device as the host would, activates them controller first, moves the axis to the
// target given on the command line, prints the position read back, and deactivates.
using System;
using System.Globalization;
using System.Threading;
using AuroraACS;

double target = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 100;

var acs = new ACSDevice(isSimulation: false) { DeviceId = "ACS", Config = new ACSDeviceConfig() };
var motor = new ACSMotor("MotorX", acs, bufferNo: 0, axisNo: 0, axisName: "X") { Config = new ACSMotorConfig("MotorX") };
var io = new ACSIO(acs) { DeviceId = "ACSIO", Config = new ACSIOConfig() };

if (acs.Activate() != 0 || motor.Activate() != 0 || io.Activate() != 0)
{
    Console.WriteLine("Activation failed");
    return 1;
}

motor.Init();
motor.SetTargetPos(target);
int ret = motor.DoMove(500);
if (ret != 0)
{
    Console.WriteLine($"Move to {target} refused: {ret}");
}
else
{
    while (motor.IsMoving()) Thread.Sleep(10);
    Console.WriteLine($"Position: {motor.GetActualPos()}");
}

io.Deactivate();
motor.Deactivate();
acs.Deactivate();
return ret == 0 ? 0 : 2;
