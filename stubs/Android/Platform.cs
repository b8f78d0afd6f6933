// Stand-in for Xamarin.Forms.Platform.Android (+ .AppCompat): Forms.Init, the activity that runs the app and gives each element
// whose type has an [assembly: ExportRenderer] its renderer, and the renderer bases the head's renderers derive from.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>Scans the activity's assembly, the app assemblies it references and those of theirs that carry [assembly: Dependency].</summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            PlatformHooks.RuntimePlatform = "Android";
            var head = activity.GetType().Assembly;
            var assemblies = new List<Assembly> { head };
            foreach (var app in References(head))
            {
                assemblies.Add(app);
                assemblies.AddRange(References(app).Where(a => a.GetCustomAttributesData().Any(d => d.AttributeType.Name == "DependencyAttribute")));
            }
            DependencyService.Initialize(assemblies.Distinct().ToArray());
        }

        static IEnumerable<Assembly> References(Assembly assembly) => assembly.GetReferencedAssemblies()
            .Where(n => !n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && n.Name != "netstandard" && n.Name != "mscorlib")
            .Select(n => Assembly.Load(n));
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IDisposable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    public static class Platform
    {
        internal static FormsAppCompatActivity Activity { get; set; }

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) =>
            Activity != null && bindable != null && Activity.Renderers.TryGetValue(bindable, out var renderer) ? renderer : null;
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            AddView(control);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new TextView(Context));
                }
                // Only Text reaches the TextView, whereas Xamarin's LabelRenderer also applies the
                // label's color, font, alignment and formatted text.
                Control.SetText(e.NewElement.Text, TextView.BufferType.Normal);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                Control.SetText(Element.Text, TextView.BufferType.Normal);
            }
        }
    }

    public class SliderRenderer : ViewRenderer<Slider, SeekBar>, SeekBar.IOnSeekBarChangeListener
    {
        const int Steps = 1000;

        public SliderRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var seekBar = new SeekBar(Context) { Max = Steps };
                    seekBar.SetOnSeekBarChangeListener(this);
                    SetNativeControl(seekBar);
                }
                UpdateProgress();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Slider.ValueProperty.PropertyName || e.PropertyName == Slider.MinimumProperty.PropertyName || e.PropertyName == Slider.MaximumProperty.PropertyName)
            {
                UpdateProgress();
            }
        }

        void UpdateProgress()
        {
            var range = Element.Maximum - Element.Minimum;
            Control.Progress = range > 0 ? (int)((Element.Value - Element.Minimum) / range * Steps) : 0;
        }

        void SeekBar.IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            if (fromUser)
            {
                Element.Value = Element.Minimum + (Element.Maximum - Element.Minimum) * progress / Steps;
            }
        }

        void SeekBar.IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        void SeekBar.IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar)
        {
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        Dictionary<Type, Type> exported;
        bool started;

        internal Dictionary<VisualElement, IVisualElementRenderer> Renderers { get; } = new Dictionary<VisualElement, IVisualElementRenderer>(ReferenceEqualityComparer.Instance);

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Platform.Activity = this;
            exported = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetCustomAttributesData()).Where(d => d.AttributeType.Name == "ExportRendererAttribute")
                .GroupBy(d => (Type)d.ConstructorArguments[0].Value).ToDictionary(g => g.Key, g => (Type)g.Last().ConstructorArguments[1].Value);
            SyncRenderers();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started)
            {
                application?.SendResume();
            }
            else
            {
                application?.SendStart();
            }
            started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }

        /// <summary>Stand-in only: gives each element now in the app's tree its renderer and disposes those of elements that left it.</summary>
        public void SyncRenderers()
        {
            var live = new HashSet<VisualElement>(ReferenceEqualityComparer.Instance);
            var added = new List<IVisualElementRenderer>();
            var roots = new List<Element>();
            if (application?.MainPage != null)
            {
                roots.Add(application.MainPage);
                roots.AddRange(application.MainPage.Navigation.ModalStack);
            }
            foreach (var root in roots)
            {
                Walk(root, live, added);
            }
            foreach (var gone in Renderers.Where(p => !live.Contains(p.Key)).ToList())
            {
                Renderers.Remove(gone.Key);
                gone.Value.View.DispatchDetachedFromWindow();
                gone.Value.Dispose();
            }
            var metrics = Resources.DisplayMetrics;
            foreach (var renderer in added)
            {
                renderer.View.DispatchAttachedToWindow(metrics.WidthPixels, metrics.HeightPixels);
            }
        }

        void Walk(Element element, HashSet<VisualElement> live, List<IVisualElementRenderer> added)
        {
            if (element is VisualElement visual && live.Add(visual) && !Renderers.ContainsKey(visual))
            {
                for (var type = visual.GetType(); type != null; type = type.BaseType)
                {
                    if (exported.TryGetValue(type, out var rendererType))
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, this);
                        Renderers[visual] = renderer;
                        renderer.SetElement(visual);
                        added.Add(renderer);
                        break;
                    }
                }
            }
            foreach (var child in element.LogicalChildren.ToList())
            {
                Walk(child, live, added);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>Holds the action bar: a Toolbar whose AppCompatTextView shows the current page's title.</summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        global::Android.Support.V7.Widget.AppCompatTextView title;

        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && title == null)
            {
                // Builds only the toolbar and its title, whereas Xamarin's renderer also hosts
                // each page's view, the back arrow and the toolbar items.
                var toolbar = new global::Android.Support.V7.Widget.Toolbar(Context);
                title = new global::Android.Support.V7.Widget.AppCompatTextView(Context);
                toolbar.AddView(title);
                AddView(toolbar);
            }
            UpdateTitle();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
            {
                UpdateTitle();
            }
        }

        void UpdateTitle() => title?.SetText(Element?.CurrentPage?.Title, TextView.BufferType.Normal);
    }
}
