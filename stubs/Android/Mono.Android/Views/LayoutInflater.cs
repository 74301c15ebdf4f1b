// Stand-in for Android.Views.LayoutInflater of Mono.Android: builds stand-in views from the app's Resources/layout/NAME.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Phone;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public partial class LayoutInflater : Java.Lang.Object
    {
        /// <summary>
        /// Inflate builds views top down from the layout XML found by Host.FilePath. Tags are
        /// matched case-insensitively to View types, and only id, visibility, text and src are
        /// applied. Android also applies layout_width, layout_height and other attributes.
        /// </summary>
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, Type> types;
        readonly Context context;

        public LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(XDocument.Load(Host.FilePath(resource)).Root);
            // When attachToRoot is false, root is ignored, unlike Android, which builds the view's
            // LayoutParams from it.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Create(XElement element)
        {
            var type = TypeOf(element.Name.LocalName);
            var attrs = new AttributeSet(element);
            var view = (View)(type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }) != null
                ? Activator.CreateInstance(type, context, attrs)
                : Activator.CreateInstance(type, context));
            var id = attrs.GetAttributeValue(null, "id");
            if (id != null)
                view.Id = Host.Id(id);
            switch (attrs.GetAttributeValue(null, "visibility"))
            {
                case "invisible": view.Visibility = ViewStates.Invisible; break;
                case "gone": view.Visibility = ViewStates.Gone; break;
            }
            if (view is TextView text && attrs.GetAttributeValue(null, "text") != null)
                text.Text = Host.Text(attrs.GetAttributeValue(null, "text"));
            if (view is ImageView image && attrs.GetAttributeValue(null, "src") != null)
                image.Image = attrs.GetAttributeValue(null, "src").Substring("@drawable/".Length);
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Create(child));
            return view;
        }

        static Type TypeOf(string tag)
        {
            if (types == null)
                types = typeof(View).Assembly.GetTypes().Concat(Host.App.GetTypes())
                    .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
                    .GroupBy(t => t.FullName.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First());
            var key = tag.ToLowerInvariant();
            foreach (var name in new[] { key, "android.widget." + key, "android.views." + key, key.Replace("android.view.", "android.views.") })
                if (types.TryGetValue(name, out var type))
                    return type;
            throw new InflateException("Binary XML file: Error inflating class " + tag);
        }

        class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            readonly XElement element;
            public AttributeSet(XElement element) { this.element = element; }
            public string GetAttributeValue(string ns, string name) => (string)element.Attribute(android + name) ?? (string)element.Attribute(name);
        }
    }

    public partial class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }
}
