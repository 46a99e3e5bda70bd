using System.Windows.Controls;

namespace AuroraACS.Views
{
    /// <summary>
    /// Interaction logic for ACSIOView.xaml
    /// </summary>
    public partial class ACSIOView : UserControl
    {
        /// <summary>
        /// Empty view; its behaviour comes from the bound data context.
        /// </summary>
        public ACSIOView()
        {
            InitializeComponent();
        }
    }
}
