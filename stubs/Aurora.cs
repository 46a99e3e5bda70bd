// Stand-in for the host framework (namespaces Aurora, Aurora.Api, Aurora.Api.Devices,
// Aurora.Api.Manager, Aurora.View, AuroraMotor). The host program that loads this plug-in is the
// maker's own and can't be had; this plain stand-in holds only the members the plug-in calls, so
// the plug-in's code can run. The host's manager, event bus and setting store are handed in by the
// host and stay interfaces here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Aurora.Api;
using Aurora.Api.Manager;

namespace Aurora
{
    /// <summary>Host-wide application state.</summary>
    public static class ApplicationExt
    {
        /// <summary>The host-wide simulation switch; off unless the host sets it.</summary>
        public static bool IsSimulation { get; set; }
    }

    /// <summary>The store of setting items, by id.</summary>
    public interface ISettingEntry
    {
        ISettingItem this[string id] { get; }
        void Save(string id, ISettingItem item, string by);
    }

    /// <summary>What the host hands to a plug-in's panels.</summary>
    public interface IAuroraEnvironment
    {
        IDeviceManager DeviceManager { get; }
        IEventObservable EventObservable { get; }
        ISettingEntry SettingEntry { get; }
    }
}

namespace Aurora.Api
{
    /// <summary>A device's configuration, as the host keeps it.</summary>
    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; set; }
    }

    /// <summary>How a device is reached.</summary>
    public interface IConnConfig
    {
    }

    /// <summary>An item of the host's setting store.</summary>
    public interface ISettingItem
    {
    }

    /// <summary>Result codes of the int device methods.</summary>
    public static class ErrorType
    {
        public const int NONE = 0;
    }

    public enum TargetPosType
    {
        ABS,
        INC,
        INCREMENTAL = INC,
    }

    public enum eJogSpeed
    {
        L,
        M,
        H,
    }

    /// <summary>A closed range; a (min, max) tuple converts to it.</summary>
    public class Range<T>
    {
        public T Min { get; set; }
        public T Max { get; set; }

        public Range() { }

        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public static implicit operator Range<T>((T Min, T Max) range) => new Range<T>(range.Min, range.Max);
    }

    /// <summary>A closed range as a motor reports its limits.</summary>
    public class Range2<T> : Range<T>
    {
        public Range2(T min, T max) : base(min, max) { }
    }

    /// <summary>
    /// A device the host manages. The host sets DeviceId and Config, then calls Activate and
    /// Deactivate.
    /// </summary>
    public abstract class Device
    {
        protected Device() { }

        protected Device(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }

        public Api.Devices.DeviceType Type { get; protected set; }

        public bool IsSimul { get; protected set; }

        public bool IsActivated { get; private set; }

        /// <summary>The configuration the host gives the device; Activate hands it to DoActivate.</summary>
        public IDeviceConfig Config { get; set; }

        /// <summary>Runs DoActivate with the device's config; activated once that returns 0.</summary>
        public int Activate()
        {
            int ret = DoActivate(Config);
            if (ret == ErrorType.NONE) IsActivated = true;
            return ret;
        }

        /// <summary>Runs DoDeactivate while still activated, then clears the flag.</summary>
        public int Deactivate()
        {
            int ret = DoDeactivate();
            IsActivated = false;
            return ret;
        }

        protected abstract int DoActivate(IDeviceConfig config);

        protected abstract int DoDeactivate();
    }

    /// <summary>The host's log: one line each on the console.</summary>
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public void D(string message, string function = null) => Write("D", message, function);
        public void I(string message, string function = null) => Write("I", message, function);
        public void W(string message, string function = null) => Write("W", message, function);
        public void E(string message, string function = null) => Write("E", message, function);
        public void V(string message, string function = null) => Write("V", message, function);

        /// <summary>A warning that names the calling member.</summary>
        public void FuncW(string message, [CallerMemberName] string function = null) => Write("W", message, function);

        private void Write(string level, string message, string function)
        {
            string where = function == null ? _name : $"{_name}.{function}";
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {where}: {message}");
        }
    }
}

namespace Aurora.Api.Devices
{
    public enum DeviceType
    {
        None,
        IO,
    }

    public class SocketAddress
    {
        public string IpAddress { get; set; } = "127.0.0.1";
        public int PortNumber { get; set; } = 701;
    }

    /// <summary>A TCP connection setting; by default it points at this machine.</summary>
    public class SocketConnConfig : IConnConfig
    {
        public SocketAddress Address { get; set; } = new SocketAddress();
    }
}

namespace Aurora.Api.Manager
{
    /// <summary>The host's device registry, handed in by the host.</summary>
    public interface IDeviceManager
    {
        Device this[string id] { get; }
        IDeviceConfig GetDeviceConfig(string id);
        void SaveDeviceConfig(string id);
    }

    /// <summary>A message on the host's event bus.</summary>
    public class EventMessage
    {
        public object Param { get; set; }
    }

    /// <summary>The host's event bus, handed in by the host.</summary>
    public interface IEventObservable
    {
        IObservable<EventMessage> AsObservable(string name);
    }
}

namespace Aurora.View
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets the field and notifies; returns whether the value changed.</summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(name);
            return true;
        }

        public void NotifyPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    /// <summary>The host's dialogs; a WPF MessageBox is their plain form.</summary>
    public static class MessageUtil
    {
        public static bool ShowYesNoMessageDialog(string title, string text) =>
            System.Windows.MessageBox.Show(text, title, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes;

        public static void CreateAndShowMessageDialog(string title, string text) => System.Windows.MessageBox.Show(text, title);
    }
}

namespace AuroraMotor
{
    /// <summary>The host's servo axis: the members a motor plug-in provides.</summary>
    public abstract class AuroraMotorBase : Device
    {
        protected AuroraMotorBase(string deviceId, int axisIndex) : base(deviceId) { }

        public abstract int ClearAlarm();
        public abstract bool IsAlarm();
        public abstract IList<string> GetAlarm();
        public abstract double GetActualPos();
        public abstract bool IsTargetPosLimit();
        public abstract Range2<double> GetPosLimit();
        public abstract double GetTargetPos();
        public abstract double GetActualVel();
        public abstract Range<double> GetVelLimit();
        public abstract int Home();
        public abstract bool IsHomeCompleted();
        public abstract bool IsMoving();
        public abstract bool IsServoOn();
        public abstract bool IsInpos();
        public abstract int Jog(int direction, double velocity);
        public abstract int Jog(int direction);
        public abstract int JogIncrement(double increment, double velocity);
        public abstract int Move();
        public abstract int ServoOn(bool onOff);
        public abstract int SetTargetPos(double targetPos, TargetPosType type = TargetPosType.ABS);
        public abstract int SetTargetSPD(double tarVel);
        public abstract double GetTargetSPD();
        public abstract int SetJogSPD(eJogSpeed jogSPD);
        public abstract int Stop();
        public abstract int StopJog();
    }
}
