/*
 * A tappable control whose content is an AbsoluteLayout that fills it. Callers add views with
 * AddContent. A tap runs Command with CommandParameter when CanExecute allows it. Selected is only
 * stored in this class and is not read here.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Tappable button whose content is laid out in an AbsoluteLayout
    /// </summary>
    class AbsoluteViewButton : NControlTappable
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(AbsoluteViewButton));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(AbsoluteViewButton));

        public static readonly BindableProperty SelectedProperty = BindableProperty.Create(nameof(Selected), typeof(bool), typeof(AbsoluteViewButton), false);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        /// <summary>
        /// Protected so that derived buttons can reach the layout. It is the Content assigned in
        /// the constructor.
        /// </summary>
        protected AbsoluteLayout layout;

        public AbsoluteViewButton()
        {
            layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Content = layout;

            Tapped += (sender, e) =>
            {
                // CanExecute is checked on every tap with the current parameter. A null Command
                // makes taps do nothing.
                if (Command != null && Command.CanExecute(CommandParameter))
                {
                    Command.Execute(CommandParameter);
                }
            };
        }

        public void AddContent(View view)
        {
            // The proportional bounds 0,0,1,1 with all flags make the view fill the whole button.
            AddContent(view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        public void AddContent(View view, Rectangle bounds, AbsoluteLayoutFlags flags)
        {
            // Views are stacked in the order they are added, so a later view is drawn over earlier
            // ones.
            layout.Children.Add(view, bounds, flags);
        }
    }
}
