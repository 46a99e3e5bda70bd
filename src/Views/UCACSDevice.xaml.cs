/*
 * Code-behind for a device control that passes visibility changes and grid double-clicks on to its
 * UCACSDeviceViewModel data context.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace AuroraACS.Views
{
    /// <summary>
    /// Interaction logic for UCACSDevice.xaml
    /// </summary>
    public partial class UCACSDevice : UserControl
    {
        public UCACSDevice()
        {
            InitializeComponent();
            // The new visibility value becomes the command parameter; nothing runs when
            // DataContext is not that view model.
            IsVisibleChanged += (s, e) => (DataContext as UCACSDeviceViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }

        /// <summary>
        /// The sender must be a DataGrid and the DataContext must be set, because both are
        /// dereferenced here.
        /// </summary>
        private void VariableUpdate_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid.SelectedItem != null)
            {
                (DataContext as UCACSDeviceViewModel).UpdateGlobalParameter(dataGrid.SelectedItem);

            }
        }

    }
}
