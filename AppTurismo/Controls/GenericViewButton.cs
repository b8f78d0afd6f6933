/*
 * A tappable container that places its children in an inner grid, runs a bound ICommand on tap and
 * shows a translucent overlay while pressed. When Command changes, the CanExecuteChanged
 * subscription moves from the old command to the new one, and Enabled is synced with
 * CanExecute(null).
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
	[ContentProperty("Children")]
	class GenericViewButton : NControlTappable
	{
		public static readonly BindableProperty OverlayColorPressedProperty =
			BindableProperty.Create("OverlayColorPressed", typeof(Color), typeof(GenericViewButton), new Color(0.5, 0.5, 0.5, 0.25));

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create("Command", typeof(ICommand), typeof(GenericViewButton), null,
									propertyChanged: (bindable, oldValue, newValue) =>
									{
										var view = bindable as GenericViewButton;

										// Unsubscribing the old command stops it from toggling
										// this button after it has been replaced.
										if (oldValue is ICommand oldCommand)
										{
											oldCommand.CanExecuteChanged -= view.Command_CanExecuteChanged;
										}

										if (!(newValue is ICommand command))
										{
											return;
										}

										command.CanExecuteChanged += view.Command_CanExecuteChanged;

										// CanExecute is queried with null here and on tap, while
										// Execute receives CommandParameter. A command whose
										// availability depends on its parameter is therefore
										// checked against null.
										view.Enabled = command.CanExecute(null);
									});

		void Command_CanExecuteChanged(object sender, EventArgs e)
		{
			Enabled = Command.CanExecute(null);
		}

		protected Grid grid;
		protected BoxView overlay;
		public GenericViewButton()
		{
			grid = new Grid { Padding = 0, Margin = 0 };
			Content = grid;

			Tapped += (sender, e) =>
			{
				if (Command != null && Command.CanExecute(null))
				{
					Command.Execute(CommandParameter);
				}
			};

			TapStart += (sender, e) =>
			{
				// A new overlay is created for each press and removed in TapEnd. The default color
				// is a mid gray at 25% opacity.
				overlay = new BoxView { Color = OverlayColorPressed };
				Children.Add(overlay);
			};

			TapEnd += (sender, e) =>
			{
				if (overlay != null)
				{
					Children.Remove(overlay);
					overlay = null;
				}
			};
		}

		/// <summary>
		/// Children exposes the inner grid's list, and ContentProperty routes XAML content there.
		/// Content views and the overlay share one cell, and the overlay, added last, draws on top.
		/// </summary>
		public Grid.IGridList<View> Children => grid.Children;

		public Color OverlayColorPressed
		{
			get => (Color)GetValue(OverlayColorPressedProperty);
			set => SetValue(OverlayColorPressedProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public Object CommandParameter { get; set; }
	}
}
