using System;
using AppTurismo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppTurismo.Controls.Video
{
    /// <summary>
    /// UI para el control del video. El UI de los videos es una vista que recibe el video a reproducir, llama un 
    /// player de video externo para cada plataforma. Los players externos no suelen proveer un UI.
    /// Se necesita un UI propio que permita accesar funcionamiento básico como play/pause, controles de tiempo, y
    /// poder mostrar diferentes controles y acciones para reproducir los videos
    /// </summary>
    public class MediaControlsBar : ContentView
    {
        IconButton PlayButton;
        IconButton PauseButton;
        CustomSlider TimelineSlider;

        //Events
        public event EventHandler PressedPlay, PressedPause;
        public event EventHandler<TimeSpan> PressedSeek;

        public MediaControlsBar()
        {
            //PlayButton
            PlayButton = new IconButton("media_play.png", new Command(TapPlay_Tapped)) {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 48,
                HeightRequest = 48
            };

            //PauseButton
            PauseButton = new IconButton("media_pause.png", new Command(TapPause_Tapped))
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 48,
                HeightRequest = 48,
            };

            //Timeline
            TimelineSlider = new CustomSlider(0, 1, 0)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                MinimumHeightRequest = 16,
            };
            // Slider values are milliseconds, because setPosition sets Maximum to the video's
            // total milliseconds.
            TimelineSlider.ValueChanged += TimelineSlider_ValueChanged;

            //Layout
            var layout = new Grid
            {
                Margin = 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                    {
                        new RowDefinition() { Height = GridLength.Auto }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition() { Width = 48 },
                        new ColumnDefinition() { Width = GridLength.Star }
                    },
                ColumnSpacing = 8,
            };

            //Add
            layout.Children.Add(PlayButton, 0, 0);
            // Play and Pause share the same cell. setPlayerState keeps only one of them visible.
            layout.Children.Add(PauseButton, 0, 0);
            layout.Children.Add(TimelineSlider, 1, 0);
            Content = layout;
            BackgroundColor = Color.FromRgba(0d, 0d, 0d, 0.5);

            //Default
            setPlayerState(VideoPlayerState.Buffering);
        }

        /// <summary>
        /// Si se estaba arrastrando el control manual de tiempo, se envía 
        /// evento de salto
        /// </summary>
        private void TimelineSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // setPosition also changes Value. Only changes made while the user drags are sent back
            // as seeks, so player updates never loop back into the player.
            if (TimelineSlider.IsSeeking)
            {
                // The value is milliseconds, truncated to a whole int. For example, 90500.7
                // becomes 1 min 30.5 s.
                PressedSeek?.Invoke(this, new TimeSpan(0,0,0,0, (int)e.NewValue));
            }
        }

        /// <summary>
        /// Se avisa de botón de pausa presionado
        /// </summary>
        private void TapPause_Tapped()
        {
            PressedPause?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Se avisa de botón de play presionado
        /// </summary>
        private void TapPlay_Tapped()
        {
            PressedPlay?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Se cambiann los botones y habilitan o deshabilitan segun el estado que se recibe
        /// </summary>
        /// <param name="state"></param>
        internal void setPlayerState(VideoPlayerState state)
        {
            switch (state)
            {
                case VideoPlayerState.Playing:
                    PlayButton.IsVisible = false;
                    PauseButton.IsVisible = true;
                    PauseButton.IsEnabled = true;
                    TimelineSlider.IsEnabled = true;
                    break;
                // Pause is hidden here, and its IsEnabled is left as it was. The Playing case
                // enables it again.
                case VideoPlayerState.Paused:
                    PlayButton.IsVisible = true;
                    PauseButton.IsVisible = false;
                    TimelineSlider.IsEnabled = true;
                    break;
                    
                // Every other state, such as Buffering, shows a disabled Pause button and locks
                // the timeline.
                default:
                    PlayButton.IsVisible = false;
                    PauseButton.IsVisible = true;
                    PauseButton.IsEnabled = false;
                    TimelineSlider.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Se cambia la barra de tiempo, si no esta siendo arrastrada manualmente
        /// </summary>
        /// <param name="position"></param>
        internal void setPosition(VideoPlayerPosition position)
        {
            // Skips updates while dragging so the thumb doesn't jump away from the user's finger.
            if (TimelineSlider.IsSeeking)
                return;

            try
            {
                // Maximum is set before Value so the new position isn't clamped to the old
                // maximum. Any error here is swallowed, and the bar keeps its last values.
                TimelineSlider.Maximum = position.total.TotalMilliseconds;
                TimelineSlider.Value = position.current.TotalMilliseconds;
            }
            catch { }
        }
    }
}
