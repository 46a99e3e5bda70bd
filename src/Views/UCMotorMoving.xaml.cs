/*
 * Turns press and release on the jog buttons into calls on the UCMotorMovingViewModel held in
 * DataContext. Each press handler parses a target from a text box, with TargetXY serving X, Y and
 * T and TargetPosZ serving Z, sends 0 when the text does not parse, and calls the matching
 * Move…Down method. Each release handler calls the matching Move…Up method with no argument. The
 * view model is fetched from DataContext on every event, so handlers use whatever DataContext is
 * current at that moment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AuroraMotor;
using static AuroraMotor.AuroraMotorBase;

namespace AuroraACS.Views
{
    /// <summary>
    /// UCMotorMoving.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCMotorMoving : UserControl
    {
        /// <summary>
        /// Only loads the XAML; every handler below needs DataContext to be a
        /// UCMotorMovingViewModel, since the "as" cast gives null otherwise and the following call
        /// would throw.
        /// </summary>
        public UCMotorMoving()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parses with the current culture: text "12.5" sends 12.5, while "abc" or an empty box
        /// sends 0.
        /// </summary>
        private void ButtonMoveX_P_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            double target = 0;
            if (double.TryParse(TargetXY.Text, out target))
            {
                Mov.MoveXPositiveDown(target);
            }
            else
            {
                Mov.MoveXPositiveDown(0);
            }
        }

        /// <summary>
        /// Release pairs with the press above and carries no target.
        /// </summary>
        private void ButtonMoveX_P_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveXPositiveUp();
        }

        /// <summary>
        /// double.TryParse already writes 0 to target on failure, so text that does not parse sends
        /// 0 just as in the X positive handler.
        /// </summary>
        private void ButtonMoveN_X_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            double target = 0;
            if (double.TryParse(TargetXY.Text, out target))
            {

            }
            else
            {
                target = 0;
            }

            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveXNegativeDown(target);
        }

        private void ButtonMoveN_X_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveXNegativeUp();
        }

        /// <summary>
        /// Y reads the same TargetXY box as X, so one value serves both axes.
        /// </summary>
        private void ButtonMoveN_Y_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double target = 0;
            if (double.TryParse(TargetXY.Text, out target))
            {

            }
            else
            {
                target = 0;
            }
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveYNegativeDown(target);
        }

        private void ButtonMoveN_Y_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveYNegativeUp();
        }

        /// <summary>
        /// Same parse and fallback to 0 as the Y negative handler, then the positive down call.
        /// </summary>
        private void ButtonMoveP_Y_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double target = 0;
            if (double.TryParse(TargetXY.Text, out target))
            {

            }
            else
            {
                target = 0;
            }
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveYPositiveDown(target);
        }

        private void ButtonMoveP_Y_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveYPositiveUp();
        }

        /// <summary>
        /// Z reads its own TargetPosZ box; text that does not parse sends 0.
        /// </summary>
        private void ButtonMoveP_Z_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double target = 0;
            if (double.TryParse(TargetPosZ.Text, out target))
            {

            }
            else
            {
                target = 0;
            }
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveZPositiveDown(target);

        }

        private void ButtonMoveP_Z_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveZPositiveUp();
        }

        /// <summary>
        /// Mirrors the Z positive handler with the negative down call.
        /// </summary>
        private void ButtonMoveN_Z_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double target = 0;
            if (double.TryParse(TargetPosZ.Text, out target))
            {

            }
            else
            {
                target = 0;
            }
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveZNegativeDown(target);
        }

        private void ButtonMoveN_Z_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveZNegativeUp();
        }

        /// <summary>
        /// T reads TargetXY as X and Y do, and is wired to the tunneling Preview event, which
        /// reaches this handler before the bubbling MouseLeftButtonDown.
        /// </summary>
        private void ButtonMoveP_T_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double target = 0;
            if (double.TryParse(TargetXY.Text, out target))
            {

            }
            else
            {
                target = 0;
            }

            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveTPositiveDown(target);
            
        }

        /// <summary>
        /// Preview release, paired with the Preview press of the T positive button.
        /// </summary>
        private void ButtonMoveP_T_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveTPositiveUp();
        }

        /// <summary>
        /// Same TargetXY parse and 0 fallback as the T positive handler, then the negative down
        /// call.
        /// </summary>
        private void ButtonMoveN_T_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double target = 0;
            if (double.TryParse(TargetXY.Text, out target))
            {

            }
            else
            {
                target = 0;
            }

            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveTNegativeDown(target);

        }

        /// <summary>
        /// Preview release, paired with the Preview press of the T negative button.
        /// </summary>
        private void ButtonMoveN_T_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            UCMotorMovingViewModel Mov = this.DataContext as UCMotorMovingViewModel;
            Mov.MoveTNegativeUp();
        }
    }
}
