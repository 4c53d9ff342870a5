// Stand-in for the Android platform: the device's resources. Names and ids come from the app's
// aapt-generated Resource class; strings, colours, styles, layouts and menus from the Resources/
// folder copied beside the app's assembly. Layouts inflate to the stand-in's views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidDevice
{
    sealed class DeviceResources
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        const string AppNs = "http://schemas.android.com/apk/res-auto";

        static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            { "Animation", "anim" }, { "Color", "color" }, { "Drawable", "drawable" }, { "Id", "id" },
            { "Layout", "layout" }, { "Menu", "menu" }, { "String", "string" }, { "Style", "style" }
        };

        readonly string _dir;
        readonly Assembly _app;
        readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        readonly Dictionary<string, int> _ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        readonly Dictionary<string, string> _colors = new Dictionary<string, string>();
        readonly Dictionary<string, XElement> _styles = new Dictionary<string, XElement>();
        readonly Dictionary<string, Type> _viewTypes = new Dictionary<string, Type>();

        internal DeviceResources(Assembly app, string resourcesDir)
        {
            _app = app;
            _dir = resourcesDir;
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                if (!Kinds.TryGetValue(nested.Name, out var kind)) continue;
                foreach (var field in nested.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetRawConstantValue();
                    _names[id] = kind + "/" + field.Name;
                    _ids[kind + "/" + field.Name] = id;
                }
            }
            _names[Android.Resource.Id.Home] = "id/home";
            _names[Android.Resource.Layout.SimpleSpinnerDropDownItem] = "layout/simple_spinner_dropdown_item";
            if (!Directory.Exists(resourcesDir)) return;
            foreach (var file in Directory.GetDirectories(resourcesDir, "values*").SelectMany(d => Directory.GetFiles(d, "*.xml")))
            {
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    var name = (string)e.Attribute("name");
                    if (e.Name == "string") _strings[name] = Text(e);
                    else if (e.Name == "color") _colors[name] = e.Value.Trim();
                    else if (e.Name == "style") _styles[name] = e;
                }
            }
        }

        /// <summary>The resource's name (its kind left off), or null for an unknown id.</summary>
        internal string Name(int id) => _names.TryGetValue(id, out var n) ? n.Substring(n.IndexOf('/') + 1) : null;

        /// <summary>The id of an id resource by name, -1 for none.</summary>
        internal int IdOf(string name) => _ids.TryGetValue("id/" + name, out var id) ? id : -1;

        internal string GetString(int id)
        {
            if (_names.TryGetValue(id, out var n) && n.StartsWith("string/") && _strings.TryGetValue(n.Substring(7), out var s)) return s;
            throw new Java.Lang.RuntimeException("Resources$NotFoundException: String resource ID #0x" + id.ToString("x"));
        }

        internal int GetColor(int id)
        {
            // A colour id that the Resource class names but no values file defines reads as 0 here
            // through ParseColor(null), where Android throws Resources.NotFoundException.
            if (_names.TryGetValue(id, out var n) && n.StartsWith("color/")) return ParseColor(_colors.GetValueOrDefault(n.Substring(6)));
            throw new Java.Lang.RuntimeException("Resources$NotFoundException: Resource ID #0x" + id.ToString("x"));
        }

        /// <summary>A theme shows an action bar unless it or a parent says NoActionBar or turns it off.</summary>
        internal bool HasActionBar(string theme)
        {
            for (var name = theme?.Replace("@style/", ""); name != null;)
            {
                // Any theme whose name holds NoActionBar counts as having none, whatever its items
                // say; a parent not among the app's styles, such as a framework theme, ends the
                // search with an action bar.
                if (name.Contains("NoActionBar")) return false;
                if (!_styles.TryGetValue(name, out var style)) return true;
                foreach (var item in style.Elements("item"))
                {
                    var key = ((string)item.Attribute("name"))?.Replace("android:", "");
                    if (key == "windowActionBar" && item.Value.Trim() == "false" || key == "windowNoTitle" && item.Value.Trim() == "true") return false;
                }
                var parent = (string)style.Attribute("parent");
                name = parent != null ? parent.Replace("@style/", "") : name.Contains('.') ? name.Substring(0, name.LastIndexOf('.')) : null;
            }
            return true;
        }

        internal View Inflate(int layoutId, Context context)
        {
            var name = Name(layoutId);
            // A plain TextView stands in for the framework's drop-down item layout, which Android
            // inflates as a CheckedTextView.
            if (layoutId == Android.Resource.Layout.SimpleSpinnerDropDownItem) return new TextView(context);
            var file = FindFile("layout", name) ?? throw new Java.Lang.RuntimeException("Resources$NotFoundException: layout " + (name ?? "#0x" + layoutId.ToString("x")));
            return Create(XDocument.Load(file, LoadOptions.SetLineInfo).Root, context);
        }

        View Inflate(string layout, Context context) => Inflate(_ids.GetValueOrDefault("layout/" + layout.Replace("@layout/", ""), 0), context);

        /// <summary>Menu items in order; one with an actionLayout gets that layout as its action view.</summary>
        internal void InflateMenu(int menuId, Menu menu, Activity activity)
        {
            var name = Name(menuId);
            var file = FindFile("menu", name) ?? throw new Java.Lang.RuntimeException("Resources$NotFoundException: menu " + name);
            foreach (var item in XDocument.Load(file).Root.Descendants("item"))
            {
                var layout = Attr(item, "actionLayout") ?? (string)item.Attribute(XName.Get("actionLayout", AppNs));
                var actionView = layout == null ? null : Inflate(layout, activity);
                menu.Items.Add(new MenuItem(ParseId(Attr(item, "id")), Resolve(Attr(item, "title")), actionView));
            }
        }

        View Create(XElement e, Context context)
        {
            var tag = e.Name.LocalName;
            if (tag == "include")
            {
                var included = Inflate((string)e.Attribute("layout"), context);
                if (Attr(e, "id") != null) included.Id = ParseId(Attr(e, "id"));
                return included;
            }
            var type = ViewType(tag == "view" ? (string)e.Attribute("class") : tag);
            View view;
            try
            {
                // Each view gets an empty attribute set, so its constructor sees none of the
                // element's attributes as it would on Android; only the few applied below take
                // effect.
                view = (View)Activator.CreateInstance(type ?? throw new ArgumentException("no such class"),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context, new XmlAttributes() }, null);
            }
            catch (Exception ex)
            {
                throw new InflateException("Binary XML file line #" + ((System.Xml.IXmlLineInfo)e).LineNumber + ": Error inflating class " + tag, ex is TargetInvocationException ? ex.InnerException : ex);
            }
            if (Attr(e, "id") != null) view.Id = ParseId(Attr(e, "id"));
            if (view is TextView text)
            {
                if (Attr(e, "text") != null) text.Text = Resolve(Attr(e, "text"));
                if (Attr(e, "hint") != null) text.Hint = Resolve(Attr(e, "hint"));
            }
            var visibility = Attr(e, "visibility");
            if (visibility != null) view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Attr(e, "enabled") != null) view.Enabled = Attr(e, "enabled") == "true";
            if (Attr(e, "clickable") != null) view.Clickable = Attr(e, "clickable") == "true";
            view.LayoutParameters = new ViewGroup.LayoutParams(Dimension(Attr(e, "layout_width")), Dimension(Attr(e, "layout_height")));
            if (view is ViewGroup group)
                foreach (var child in e.Elements().Where(c => c.Name.LocalName != "requestFocus"))
                    group.AddView(Create(child, context));
            return view;
        }

        /// <summary>Framework widgets by their tag; custom and androidx views by their full class name.</summary>
        Type ViewType(string tag)
        {
            lock (_viewTypes)
            {
                if (_viewTypes.TryGetValue(tag, out var type)) return type;
                var own = typeof(View).Assembly;
                type = tag.Contains('.')
                    ? own.GetTypes().Concat(_app.GetTypes()).FirstOrDefault(t => string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase) && typeof(View).IsAssignableFrom(t))
                    : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => own.GetType(ns + tag)).FirstOrDefault(t => t != null);
                return _viewTypes[tag] = type;
            }
        }

        string FindFile(string kind, string name)
        {
            var dir = Path.Combine(_dir, kind);
            return name == null || !Directory.Exists(dir) ? null
                : Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0], name, StringComparison.OrdinalIgnoreCase));
        }

        static string Attr(XElement e, string name) => (string)e.Attribute(XName.Get(name, AndroidNs));

        int ParseId(string value)
        {
            if (value == null) return -1;
            var name = value.Substring(value.IndexOf('/') + 1);
            if (value.StartsWith("@android:id/"))
                return name == "home" ? Android.Resource.Id.Home : 0x01020000 | (name.GetHashCode() & 0xFFFF);
            return _ids.GetValueOrDefault("id/" + name, -1);
        }

        string Resolve(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            return _strings.GetValueOrDefault(value.Substring(8));
        }

        static int Dimension(string value)
        {
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            var m = Regex.Match(value ?? "", @"^(-?[\d.]+)(dp|dip|sp|px)$");
            // Sizes in dp and sp are taken as plain pixels, with no scaling by display density as
            // Android applies; any other unit gives WrapContent.
            return m.Success ? (int)float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : ViewGroup.LayoutParams.WrapContent;
        }

        int ParseColor(string value)
        {
            if (value == null) return 0;
            if (value.StartsWith("@color/")) return ParseColor(_colors.GetValueOrDefault(value.Substring(7)));
            if (value == "@android:color/white") return unchecked((int)0xFFFFFFFF);
            if (value == "@android:color/black") return unchecked((int)0xFF000000);
            var hex = value.TrimStart('#');
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            return unchecked((int)Convert.ToUInt32(hex, 16));
        }

        /// <summary>aapt's reading of a string: quotes keep spaces, else runs of white space fold; escapes resolved.</summary>
        static string Text(XElement e)
        {
            var s = e.Value;
            s = s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : Regex.Replace(s, @"\s+", " ").Trim();
            return Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }
    }
}
