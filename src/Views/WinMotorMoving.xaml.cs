using System.Windows;
using System.Windows.Controls;

namespace AuroraACS.Views
{
    /// <summary>
    /// WinMotorMoving.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WinMotorMoving : Window
    {
        /// <summary>
        /// The window only hosts the motion panel control.
        /// </summary>
        public WinMotorMoving()
        {
            InitializeComponent();
        }
    }
}
