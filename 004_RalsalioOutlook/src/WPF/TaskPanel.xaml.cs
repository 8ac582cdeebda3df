/*
 * User control exposing a bindable CurrentText property that raises PropertyChanged on each
 * assignment so bound views refresh; its Loaded handler is empty.
 */
namespace Ralsalio.Outlook.WPF
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TaskPanel.xaml
    /// </summary>
    public partial class TaskPanel : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _currenttext;

        public string CurrentText
        {
            get { return _currenttext; }
            // The notification is raised on every set, even when the new value equals the old one.
            set
            {
                _currenttext = value;
                OnPropertyChanged("CurrentText");
            }
        }
        
        private void OnPropertyChanged(string name)
        {
            // Copying the delegate first keeps the null check and the call on the same subscriber
            // list, even if the last subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        
        public TaskPanel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
