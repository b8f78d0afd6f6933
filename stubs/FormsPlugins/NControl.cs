// Stand-in for NControl (namespace NControl.Abstractions): NControlView, a ContentView drawn by a renderer; there is none here, so Draw is not called and touches come from the host.
using System.Collections.Generic;
using NGraphics;
using Xamarin.Forms;
using Point = NGraphics.Point;

namespace NControl.Abstractions
{
    public class NControlView : ContentView
    {
        public virtual void Draw(ICanvas canvas, Rect rect)
        {
        }

        /// <summary>Asks the renderer to redraw; without a renderer nothing is drawn.</summary>
        public void Invalidate()
        {
        }

        public virtual bool TouchesBegan(IEnumerable<Point> points) => false;

        public virtual bool TouchesMoved(IEnumerable<Point> points) => false;

        public virtual bool TouchesEnded(IEnumerable<Point> points) => false;

        public virtual bool TouchesCancelled(IEnumerable<Point> points) => false;
    }
}
