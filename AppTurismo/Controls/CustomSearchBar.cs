/*
 * A SearchBar that forwards each change of its text to TextChangedCommand, passing the new text
 * rather than the old one.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// SearchBar that runs TextChangedCommand with the new text each time the text changes
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
        public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(CustomSearchBar));

        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public CustomSearchBar()
        {
            TextChanged += (sender, e) =>
            {
                // The command is checked on every change. When it is null or CanExecute is false,
                // that change is dropped and not replayed later.
                if (TextChangedCommand != null && TextChangedCommand.CanExecute(e.NewTextValue))
                {
                    TextChangedCommand.Execute(e.NewTextValue);
                }
            };
        }
    }
}
