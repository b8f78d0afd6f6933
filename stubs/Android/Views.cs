// Stand-in for Mono.Android's Android.Views/Widget/Graphics, Android.Support.V7.Widget and ME.Grantland.Widget (AutofitTextView):
// a view tree that is attached to the window (sized to the screen) and detached; nothing is drawn.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsAttachedToWindow { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        /// <summary>
        /// Never called in this stub; Android calls it when the device configuration changes.
        /// </summary>
        protected virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        internal virtual void DispatchAttachedToWindow(int width, int height)
        {
            // Android sets Width and Height during layout from the parent and the LayoutParams;
            // here they simply take the given size on attaching.
            Width = width;
            Height = height;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (IsAttachedToWindow)
            {
                IsAttachedToWindow = false;
                OnDetachedFromWindow();
            }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        /// <summary>
        /// Android throws IllegalStateException when the child already has a parent; this stub adds
        /// it again without a check.
        /// </summary>
        public void AddView(View child)
        {
            children.Add(child);
            if (IsAttachedToWindow)
            {
                child.DispatchAttachedToWindow(Width, Height);
            }
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.DispatchDetachedFromWindow();
            }
        }

        internal override void DispatchAttachedToWindow(int width, int height)
        {
            base.DispatchAttachedToWindow(width, height);
            foreach (var child in children.ToArray())
            {
                child.DispatchAttachedToWindow(width, height);
            }
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in children.ToArray())
            {
                child.DispatchDetachedFromWindow();
            }
            base.DispatchDetachedFromWindow();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    /// <summary>Its surface becomes available when the view is attached to the window and is destroyed when it is detached.</summary>
    public class TextureView : View
    {
        public TextureView(Context context) : base(context)
        {
        }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }
        public SurfaceTexture SurfaceTexture { get; private set; }
        public bool IsAvailable => SurfaceTexture != null;

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            SurfaceTexture = new SurfaceTexture();
            SurfaceTextureListener?.OnSurfaceTextureAvailable(SurfaceTexture, Width, Height);
        }

        protected override void OnDetachedFromWindow()
        {
            var surface = SurfaceTexture;
            SurfaceTexture = null;
            if (surface != null)
            {
                // Android releases the SurfaceTexture when the listener returns true; this stub
                // ignores the return value.
                SurfaceTextureListener?.OnSurfaceTextureDestroyed(surface);
            }
            base.OnDetachedFromWindow();
        }

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    public sealed class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture)
        {
        }

        /// <summary>
        /// Empty in this stub; Android releases the surface's resources.
        /// </summary>
        public void Release()
        {
        }
    }

    public enum SurfaceOrientation
    {
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    public sealed class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always Rotation0 in this stub, unlike Android, which reports the display's current
        /// rotation.
        /// </summary>
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    [System.Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        CenterVertical = 16
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public Java.Lang.ICharSequence TextFormatted { get; private set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public Typeface Typeface { get; private set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        public void SetText(string text, BufferType type)
        {
            Text = text;
            TextFormatted = null;
        }

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString();
            TextFormatted = text;
        }

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        /// <summary>
        /// The style is ignored here; Android uses it to pick, or fake, a bold or italic face.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }
    }

    public class RelativeLayout : Android.Views.ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// Empty in this stub; Android applies the gravity to the layout's children.
        /// </summary>
        public void SetHorizontalGravity(Android.Views.GravityFlags gravity)
        {
        }

        public void SetVerticalGravity(Android.Views.GravityFlags gravity)
        {
        }
    }

    public class SeekBar : Android.Views.View
    {
        IOnSeekBarChangeListener listener;
        int progress;

        public SeekBar(Context context) : base(context)
        {
        }

        public Drawable ProgressDrawable { get; } = new Drawable();
        public Drawable Thumb { get; } = new Drawable();
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => progress;
            set
            {
                value = System.Math.Clamp(value, 0, Max);
                if (value != progress)
                {
                    progress = value;
                    listener?.OnProgressChanged(this, value, false);
                }
            }
        }

        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => listener = l;

        public interface IOnSeekBarChangeListener
        {
            void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
            void OnStartTrackingTouch(SeekBar seekBar);
            void OnStopTrackingTouch(SeekBar seekBar);
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }

    public class AppCompatTextView : Android.Widget.TextView
    {
        public AppCompatTextView(Context context) : base(context)
        {
        }
    }
}

namespace ME.Grantland.Widget
{
    /// <summary>Fits the text to the view's size when drawn; nothing is drawn here.</summary>
    public sealed class AutofitHelper : Java.Lang.Object
    {
        public static AutofitHelper Create(Android.Widget.TextView view) => new AutofitHelper();

        /// <summary>
        /// The size is ignored in this stub; the library sets the smallest size the text may shrink
        /// to.
        /// </summary>
        public AutofitHelper SetMinTextSize(float size) => this;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public sealed class Typeface : Java.Lang.Object
    {
        Typeface(string asset)
        {
            Asset = asset;
        }

        public static Typeface Default { get; } = new Typeface(null);

        internal string Asset { get; }

        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            try
            {
                mgr.Open(path).Dispose();
            }
            catch (System.IO.IOException)
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface(path);
        }
    }

    public sealed class SurfaceTexture : Java.Lang.Object
    {
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public sealed class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }

    public sealed class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;

        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
    }
}
