/*
 * Shows a motor panel whose view model is built for one device from the device manager and id. The
 * jog buttons move the motor only while held, because pressing starts a jog and releasing stops
 * it.
 */
using Aurora.Api.Manager;
using Microsoft.Win32;
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace AuroraACS.Views
{
    public partial class UCACSMotor : UserControl
    {
        private UCACSMotorViewModel ViewModel = null;

        public UCACSMotor(IDeviceManager devMngr, String deviceId)
        {
            InitializeComponent();
            ViewModel = new UCACSMotorViewModel(devMngr, deviceId);
            this.DataContext = ViewModel;
            // Passes each new visibility value to the view model command, so it can react when the
            // panel is shown or hidden.
            IsVisibleChanged += (s, e) => ViewModel.CMD_VisibleChanged.Execute(e.NewValue);
        }

        private void BtnJog_M_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The jog keeps running until a mouse-up on this button stops it.
            ViewModel.JogUp();
        }

        private void BtnJog_M_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing any mouse button ends the jog through the emergency stop.
            ViewModel.StopEmergency(null);
        }

        private void BtnJog_P_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.StopEmergency(null);
        }

        private void BtnJog_P_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The P button jogs down.
            ViewModel.JogDown();
        }
    }
}
