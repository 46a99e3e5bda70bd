using System.Windows.Controls;

namespace AuroraACS.Views
{
    /// <summary>
    /// UCACSDeviceNarrow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCACSDeviceNarrow : UserControl
    {
        public UCACSDeviceNarrow()
        {
            // Only loads the XAML layout; this view holds no logic of its own.
            InitializeComponent();
        }
    }
}
