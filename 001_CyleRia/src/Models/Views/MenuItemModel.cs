/*
 * Navigation menu entry that holds the target view model type, navigation parameters and display
 * state. Selecting it runs NavigateCommand with the item itself as the argument, so that handler
 * can read the item's type and parameters.
 */
using System;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation;
using CyleRia.Extensions;
using CyleRia.Models.Enums;

namespace CyleRia.Models.Views
{
    public class MenuItemModel : BindableBase
    {
        bool _isItemSelected;
        MenuStateEnum _menuStateEnum;

        string _title;

        public Type ViewModelType { get; set; }

        public NavigationParameters NavigationParams { get; set; }

        public string ImageName { get; set; }

        public string Title { get { return _title; } set { SetProperty(ref _title, value); } }

        public bool IsAvailableOfflie { get; set; }

        public MenuStateEnum ItemState { get { return _menuStateEnum; } set { SetProperty(ref _menuStateEnum, value); } }

        public bool IsItemSelected { get { return _isItemSelected; } set { SetProperty(ref _isItemSelected, value); } }

        /// <summary>
        /// Each read builds a new SingleExecutionCommand that forwards to NavigateCommand, passing
        /// this item, and does nothing if NavigateCommand is null.
        /// </summary>
        public ICommand ItemSelectedCommand => new SingleExecutionCommand(() => NavigateCommand?.Execute(this));

        public ICommand NavigateCommand { get; set; }

        /// <summary>
        /// Stores the parameters before executing, so the navigation handler that receives this
        /// item can read them.
        /// </summary>
        internal void NavigateWithParameters(NavigationParameters parameters)
        {
            NavigationParams = parameters;
            NavigateCommand?.Execute(this);
        }
    }
}
