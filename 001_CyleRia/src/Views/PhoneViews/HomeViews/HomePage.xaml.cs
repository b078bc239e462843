using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using CyleRia.Controls;
using CyleRia.Controls.CustomListView;
using CyleRia.DependencyServices;
using CyleRia.Helpers;
using CyleRia.Interfaces.Services;
using CyleRia.LocalDb;
using CyleRia.Models;
using CyleRia.ViewModels.PhoneViewModels;
using CyleRia.ViewModels.PhoneViewModels.HomeViewModels;
using CyleRia.Views.ExtensionViews;
using Xamarin.Forms;

namespace CyleRia.Views.PhoneViews.HomeViews
{
    public partial class HomePage : CustomContentPage
    {
        /// <summary>
        /// The generated partial half of this class, built from HomePage.xaml, supplies
        /// InitializeComponent.
        /// </summary>
        public HomePage()
        {
            // Must run before any named XAML element is used, since those stay null until then.
            InitializeComponent();
        }
    }
}
