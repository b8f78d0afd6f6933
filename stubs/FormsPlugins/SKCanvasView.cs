// Stand-in for SkiaSharp.Views.Forms: SKCanvasView paints onto a real SkiaSharp surface of its size (400x400 before layout; again when its size changes); touches come from the host.
using System;
using System.IO;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction type, SKPoint location)
        {
            ActionType = type;
            Location = location;
        }

        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool Handled { get; set; }
    }

    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        bool paintQueued;

        public SKCanvasView()
        {
            // the renderer repaints the surface at its new size
            SizeChanged += (sender, e) => InvalidateSurface();
        }

        public bool EnableTouchEvents
        {
            get { return (bool)GetValue(EnableTouchEventsProperty); }
            set { SetValue(EnableTouchEventsProperty, value); }
        }

        /// <summary>Stand-in only: the surface as last painted (null before the first paint).</summary>
        public SKImage LastSnapshot { get; private set; }

        /// <summary>Queues a repaint on the main thread, as the renderer does on its next frame.</summary>
        public void InvalidateSurface()
        {
            if (paintQueued)
                return;
            paintQueued = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                paintQueued = false;
                Paint();
            });
        }

        /// <summary>Stand-in only: writes the painted surface (painting it first if it never was) to a PNG file.</summary>
        public void SavePng(string path)
        {
            using (var data = (LastSnapshot ?? Paint()).Encode(SKEncodedImageFormat.Png, 100))
            using (var file = File.Create(path))
                data.SaveTo(file);
        }

        /// <summary>Stand-in only: a touch of the host at a point of the surface; returns whether the view handled it.</summary>
        public bool SendTouch(SKTouchAction action, SKPoint location)
        {
            if (!EnableTouchEvents)
                return false;
            var args = new SKTouchEventArgs(action, location);
            OnTouch(args);
            return args.Handled;
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
        }

        SKImage Paint()
        {
            var info = new SKImageInfo(Width > 0 ? (int)Width : 400, Height > 0 ? (int)Height : 400);
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                return LastSnapshot = surface.Snapshot();
            }
        }
    }
}
