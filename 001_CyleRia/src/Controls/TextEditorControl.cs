/*
 * Builds an inline editor view in code: a hidden title label, a framed multi-line editor of fixed
 * height, and Cancel and Save buttons side by side. EditorText is the one store of the text, and
 * the inner editor binds to it two-way. Changes to the text and to MinTextLength both go through
 * one callback, which re-checks whether Save can run and recolours the button. Appearance
 * properties pass to the inner controls from their change callbacks. Colours come from application
 * resources, with fixed fallbacks.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CyleRia.Controls
{
    /// <summary>
    /// Inline text editor with an optional title, a Cancel button and a Save button. Save is
    /// enabled once the text, without surrounding spaces, has at least MinTextLength characters,
    /// and runs SaveCommand with the text; Cancel runs CancelCommand. Removing the editor after
    /// either is left to the owner.
    /// </summary>
    public class TextEditorControl : ContentView
    {
        /// <summary>
        /// Two-way by default, so binding EditorText without naming a mode already writes typed
        /// text back to the owner's property.
        /// </summary>
        public static readonly BindableProperty EditorTextProperty =
            BindableProperty.Create(nameof(EditorText), typeof(string), typeof(TextEditorControl), string.Empty,
                BindingMode.TwoWay, propertyChanged: OnTextOrMinLengthChanged);

        public static readonly BindableProperty SaveCommandProperty =
            BindableProperty.Create(nameof(SaveCommand), typeof(ICommand), typeof(TextEditorControl));

        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(TextEditorControl));

        /// <summary>
        /// The callback only forwards changes, so the default empty string is never pushed and the
        /// editor keeps its own default placeholder until a value is set.
        /// </summary>
        public static readonly BindableProperty EditorPlaceholderProperty =
            BindableProperty.Create(nameof(EditorPlaceholder), typeof(string), typeof(TextEditorControl), string.Empty,
                propertyChanged: (bindable, oldValue, newValue) => ((TextEditorControl)bindable)._editor.Placeholder = (string)newValue);

        /// <summary>
        /// Later changes are forwarded to the button here, while the constructor reads the default
        /// "Save" once for the initial text.
        /// </summary>
        public static readonly BindableProperty SaveButtonTextProperty =
            BindableProperty.Create(nameof(SaveButtonText), typeof(string), typeof(TextEditorControl), "Save",
                propertyChanged: (bindable, oldValue, newValue) => ((TextEditorControl)bindable)._saveButton.Text = (string)newValue);

        /// <summary>
        /// Changes call UpdateTitle rather than setting the label text, because the label's
        /// visibility depends on the value too.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(TextEditorControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TextEditorControl)bindable).UpdateTitle());

        /// <summary>
        /// 0, the default, allows saving an empty text.
        /// </summary>
        public static readonly BindableProperty MinTextLengthProperty =
            BindableProperty.Create(nameof(MinTextLength), typeof(int), typeof(TextEditorControl), 0,
                propertyChanged: OnTextOrMinLengthChanged);

        public string EditorText
        {
            get => (string)GetValue(EditorTextProperty);
            set => SetValue(EditorTextProperty, value);
        }

        /// <summary>
        /// Executed with the editor text as parameter.
        /// </summary>
        public ICommand SaveCommand
        {
            get => (ICommand)GetValue(SaveCommandProperty);
            set => SetValue(SaveCommandProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        public string EditorPlaceholder
        {
            get => (string)GetValue(EditorPlaceholderProperty);
            set => SetValue(EditorPlaceholderProperty, value);
        }

        public string SaveButtonText
        {
            get => (string)GetValue(SaveButtonTextProperty);
            set => SetValue(SaveButtonTextProperty, value);
        }

        /// <summary>
        /// Shown above the editor; no title row when empty.
        /// </summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public int MinTextLength
        {
            get => (int)GetValue(MinTextLengthProperty);
            set => SetValue(MinTextLengthProperty, value);
        }

        private readonly Label _titleLabel;
        private readonly Editor _editor;
        private readonly Button _saveButton;
        /// <summary>
        /// Kept as a concrete Command so UpdateSaveButton can call ChangeCanExecute on it; the
        /// button's Command property exposes only ICommand.
        /// </summary>
        private readonly Command _saveButtonCommand;

        public TextEditorControl()
        {
            // Starts hidden; UpdateTitle shows it once Title is non-empty.
            _titleLabel = new Label
            {
                FontSize = 14,
                TextColor = GetColor("BlackColor", Color.Black),
                IsVisible = false
            };

            // Fixed at 120 high with auto-size off, so long text scrolls inside the editor instead
            // of growing the control.
            _editor = new Editor
            {
                HeightRequest = 120,
                FontSize = 14,
                AutoSize = EditorAutoSizeOption.Disabled
            };
            // The editor edits EditorText itself, so a two-way binding of EditorText reaches the
            // owner as the user types.
            _editor.SetBinding(Editor.TextProperty, new Binding(nameof(EditorText), BindingMode.TwoWay, source: this));

            // Passes null as the parameter; with no CancelCommand bound, a tap does nothing.
            var cancelButton = new Button
            {
                Text = "Cancel",
                CornerRadius = 20,
                HeightRequest = 40,
                BorderWidth = 1,
                BackgroundColor = Color.Transparent,
                BorderColor = GetColor("LightPurpleColor", Color.Purple),
                TextColor = GetColor("LightPurpleColor", Color.Purple),
                Command = new Command(() => CancelCommand?.Execute(null))
            };

            // CanExecute is IsTextLongEnough, and EditorText is read when the button is tapped,
            // not when the command is built. With no SaveCommand bound, the button can still be
            // enabled, but a tap does nothing.
            _saveButtonCommand = new Command(() => SaveCommand?.Execute(EditorText), IsTextLongEnough);
            _saveButton = new Button
            {
                Text = SaveButtonText,
                CornerRadius = 20,
                HeightRequest = 40,
                TextColor = Color.White,
                Command = _saveButtonCommand
            };

            var grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            // This overload takes left, right, top, bottom. The title spans both columns of row 0
            // and the framed editor both columns of row 1.
            grid.Children.Add(_titleLabel, 0, 2, 0, 1);
            grid.Children.Add(new Frame
            {
                Padding = new Thickness(5),
                HasShadow = false,
                CornerRadius = 4,
                BorderColor = GetColor("GreyColor", Color.Gray),
                Content = _editor
            }, 0, 2, 1, 2);
            // This overload takes column, then row: Cancel goes in column 0 and Save in column 1,
            // both in row 2.
            grid.Children.Add(cancelButton, 0, 2);
            grid.Children.Add(_saveButton, 1, 2);

            Content = grid;

            // Sets the first enabled state and colour, because change callbacks do not run for
            // default values; with MinTextLength 0, Save starts enabled and purple.
            UpdateSaveButton();
        }

        private static void OnTextOrMinLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TextEditorControl)bindable).UpdateSaveButton();
        }

        /// <summary>
        /// Spaces around the text do not count, so a text of spaces only never reaches a minimum
        /// above zero.
        /// </summary>
        private bool IsTextLongEnough()
        {
            // Example: with MinTextLength 3, the text "  ab " trims to "ab", which has length 2,
            // so this returns false; "abc" gives 3 and returns true. A null EditorText counts as
            // empty, and a negative minimum is always met.
            return (EditorText ?? string.Empty).Trim().Length >= MinTextLength;
        }

        /// <summary>
        /// The null checks cover change callbacks that run before the constructor has created the
        /// command and the button; the constructor's final call then sets the state.
        /// </summary>
        private void UpdateSaveButton()
        {
            // The button follows the command's CanExecute; its colour is greyed out alongside.
            _saveButtonCommand?.ChangeCanExecute();

            if (_saveButton != null)
                _saveButton.BackgroundColor = IsTextLongEnough()
                    ? GetColor("DarkPurpleColor", Color.Purple)
                    : GetColor("GreyColor", Color.Gray);
        }

        /// <summary>
        /// IsNullOrEmpty does not trim, so a title of spaces only still shows the label row.
        /// </summary>
        private void UpdateTitle()
        {
            _titleLabel.Text = Title;
            _titleLabel.IsVisible = !string.IsNullOrEmpty(Title);
        }

        private static Color GetColor(string key, Color fallback)
        {
            // Falls back when there is no current Application, when the key is absent, or when the
            // stored value is not a Color.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color)
                return color;

            return fallback;
        }
    }
}
