// Stands in for Xamarin.Forms.Platform.Android: the Forms activity, the renderer bases, the WebView and NavigationPage renderers, and Color.ToAndroid.
using System;
using Android.StandIn;
using AWebView = global::Android.Webkit.WebView;
using Context = global::Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        bool started;

        internal Application Application => application;

        // The page in the activity's content view; Android lets only the main thread change it.
        internal Page Content { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            this.application = application;
            application.NavigationProxy.Inner = Phone.Modals;
            Phone.Modals.Clear();
            Content = application.MainPage;
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "MainPage")
                {
                    if (!Phone.IsMainThread)
                    {
                        throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
                    }
                    Content = application.MainPage;
                    Phone.Modals.Clear();
                }
            };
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
                started = true;
                application?.SendStart();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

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

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        protected bool AutoPackage { get; set; } = true;

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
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
            Control = control;
            AddView(control);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new AWebView(Context));
            }
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            if (e.NewElement != null)
            {
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
                Load();
            }
        }

        void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Load();
            }
        }

        void Load()
        {
            // Only URL sources ever load in this stub, and a null URL loads nothing; the
            // Xamarin.Forms WebViewRenderer also loads HTML sources.
            if (Element.Source is UrlWebViewSource source && source.Url != null)
            {
                Control.LoadUrl(source.Url);
            }
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                AddView(new global::AndroidX.AppCompat.Widget.Toolbar(Context));
            }
        }
    }
}
