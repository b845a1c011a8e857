/*
 * Side menu control: assigning ItemsSource binds the MenuNode list to frdGroup, and a left click
 * on an item's Grid raises MenuClick with the MenuNode stored in that Grid's Tag.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TestToolMain
{
    public delegate void MenuHandler(MenuNode node);
    public partial class LeftMenu : UserControl
    {
        public event MenuHandler MenuClick;
        ObservableCollection<MenuNode> itemsSource;
        public ObservableCollection<MenuNode> ItemsSource { get => itemsSource; 
            set 
            { 
                this.frdGroup.ItemsSource = itemsSource = value;
            } 
 
        }

        public LeftMenu()
        {
            this.InitializeComponent();
        }

        private void mgMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // A Tag that holds no MenuNode passes null to the handlers.
            MenuClick?.Invoke(((Grid)sender).Tag as MenuNode);
        }
     }
}
