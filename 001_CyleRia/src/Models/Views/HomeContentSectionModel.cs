/*
 * Home screen section with a title, a button, its content items and the commands for button clicks
 * and item selection.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Mvvm;

namespace CyleRia.Models.Views
{
    public class HomeContentSectionModel : BindableBase
    {
        public string SectionName { get; set; }

        public string ButtonText { get; set; }

        public ObservableCollection<BaseContentModel> Items { get; set; }

        public ICommand ButtonClickCommand { get; set; }

        public ICommand ItemSelectedCommand { get; set; }
    }
}
