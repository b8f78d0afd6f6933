// Stand-in for Xamarin.Forms.Xaml's XamlLoader: populates an existing root from XAML text at run time, by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        /// <summary>
        /// Errors come out as the plain exception types thrown below, such as TypeLoadException,
        /// MissingMemberException, InvalidOperationException, FormatException or
        /// InvalidCastException. Xamarin.Forms instead reports XAML errors as XamlParseException,
        /// with line information.
        /// </summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new XamlLoader(view, new NameScope(), new List<object>()).Build(XDocument.Parse(xaml).Root, view);
            return view;
        }
    }

    internal sealed class XamlLoader : IServiceProvider, IProvideValueTarget
    {
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        readonly object root;
        readonly List<object> ancestors;
        readonly List<IDictionary<string, object>> building = new List<IDictionary<string, object>>();
        XElement current;

        internal XamlLoader(object root, INameScope scope, List<object> ancestors)
        {
            this.root = root;
            Scope = scope;
            this.ancestors = ancestors;
            if (root is BindableObject bindable)
                NameScope.SetNameScope(bindable, scope);
        }

        internal INameScope Scope { get; }
        public object TargetObject { get; private set; }
        public object TargetProperty { get; private set; }

        /// <summary>
        /// Only the types this loader itself implements are served: XamlLoader, IServiceProvider
        /// and IProvideValueTarget. Any other request, such as IXamlTypeResolver,
        /// IRootObjectProvider or IXmlLineInfoProvider, gives null here, unlike Xamarin.Forms,
        /// whose service provider supplies those to markup extensions.
        /// </summary>
        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        internal object Build(XElement e, object existing = null)
        {
            var type = existing?.GetType() ?? ResolveType(e.Name, e);
            if (existing == null && !e.HasElements && !string.IsNullOrWhiteSpace(e.Value))
                return ConvertTo(e.Value.Trim(), type, null, e);
            var consumed = new HashSet<string>();
            object obj = existing;
            if (obj == null && type == typeof(DataTemplate))
            {
                var body = e.Elements().FirstOrDefault();
                var snapshot = ancestors.ToList();
                obj = new DataTemplate(() =>
                {
                    var scope = new NameScope();
                    var loader = new XamlLoader(null, scope, snapshot);
                    var content = loader.Build(body);
                    if (content is BindableObject bindable)
                        NameScope.SetNameScope(bindable, scope);
                    return content;
                });
            }
            obj = obj ?? Create(type, e, consumed);
            var name = (string)e.Attribute(XName.Get("Name", XNs));
            if (name != null)
                Scope.RegisterName(name, obj);
            ancestors.Add(obj);
            var dict = obj as ResourceDictionary;
            if (dict != null)
                building.Add(dict);
            try
            {
                foreach (var a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration || a.Name.NamespaceName == XNs || consumed.Contains(a.Name.LocalName))
                        continue;
                    var ownerNs = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
                    SetMember(obj, ownerNs, a.Name.LocalName, a.Value, e, false);
                }
                if (!(obj is DataTemplate))
                {
                    foreach (var child in e.Elements())
                    {
                        if (child.Name.LocalName.Contains("."))
                        {
                            foreach (var value in child.Elements().Select(c => Build(c)).ToList())
                                SetMember(obj, child.Name.Namespace, child.Name.LocalName, value, child, true);
                            if (!child.HasElements && !string.IsNullOrWhiteSpace(child.Value))
                                SetMember(obj, child.Name.Namespace, child.Name.LocalName, child.Value.Trim(), child, false);
                        }
                        else
                        {
                            AddContent(obj, Build(child), child);
                        }
                    }
                }
            }
            finally
            {
                ancestors.RemoveAt(ancestors.Count - 1);
                if (dict != null)
                    building.Remove(dict);
            }
            if (obj is Setter setter && setter.Property != null)
                setter.Value = ConvertTo(setter.Value, setter.Property.ReturnType, null, e);
            if (IsOnPlatform(obj.GetType()))
            {
                var t = obj.GetType().GetGenericArguments()[0];
                foreach (On on in (IEnumerable)obj.GetType().GetProperty("Platforms").GetValue(obj))
                    on.Value = ConvertTo(on.Value, t, null, e);
            }
            return obj;
        }

        object Create(Type type, XElement e, HashSet<string> consumed)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            // Constructor parameters named after attributes, e.g. Style(Type targetType) with TargetType="Label".
            foreach (var ctor in type.GetConstructors().OrderBy(c => c.GetParameters().Length))
            {
                var ps = ctor.GetParameters();
                var attrs = ps.Select(p => e.Attributes().FirstOrDefault(a => a.Name.Namespace == XNamespace.None && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToArray();
                if (attrs.Any(a => a == null))
                    continue;
                var args = ps.Select((p, i) => ConvertTo(attrs[i].Value, p.ParameterType, null, e)).ToArray();
                foreach (var a in attrs)
                    consumed.Add(a.Name.LocalName);
                return ctor.Invoke(args);
            }
            throw new MissingMethodException("No constructor usable from XAML for " + type.FullName);
        }

        void AddContent(object obj, object value, XElement child)
        {
            if (obj is IDictionary<string, object> dict)
            {
                dict[(string)child.Attribute(XName.Get("Key", XNs)) ?? (value as Style)?.TargetType.FullName] = value;
                return;
            }
            for (var t = obj.GetType(); t != null; t = t.BaseType)
            {
                var cp = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).Cast<ContentPropertyAttribute>().FirstOrDefault();
                if (cp != null)
                {
                    SetMember(obj, null, cp.Name, value, child, true);
                    return;
                }
            }
            if (!TryAdd(obj, value))
                throw new InvalidOperationException(obj.GetType().FullName + " has no content property for <" + child.Name.LocalName + ">");
        }

        // Sets a property (BindableProperty first, then CLR), an attached property Owner.Prop, or adds to a collection.
        void SetMember(object obj, XNamespace ownerNs, string name, object value, XElement e, bool allowAdd)
        {
            Type owner = null;
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                owner = ResolveType(ownerNs + name.Substring(0, dot), e);
                name = name.Substring(dot + 1);
                if (owner.IsInstanceOfType(obj))
                    owner = null;
            }
            var bp = FindBindableProperty(owner ?? obj.GetType(), name);
            var clr = owner == null ? FindProperty(obj.GetType(), name) : null;
            var statics = (owner ?? obj.GetType()).GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var getter = statics.FirstOrDefault(m => m.Name == "Get" + name && m.GetParameters().Length == 1);
            var setter = owner == null ? null : statics.FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
            var propType = bp?.ReturnType ?? clr?.PropertyType ?? setter?.GetParameters()[1].ParameterType;
            if (propType == null)
                throw new MissingMemberException((owner ?? obj.GetType()).FullName, name);
            if (value is string text && text.StartsWith("{", StringComparison.Ordinal))
                value = text.StartsWith("{}", StringComparison.Ordinal) ? text.Substring(2) : ProvideMarkup(text, e, obj, (object)bp ?? clr);
            if (value is BindingBase binding && !propType.IsAssignableFrom(typeof(BindingBase)))
            {
                ((BindableObject)obj).SetBinding(bp ?? throw new InvalidOperationException(name + " is not bindable"), binding);
                return;
            }
            if (allowAdd && !propType.IsInstanceOfType(value))
            {
                var collection = bp != null ? ((BindableObject)obj).GetValue(bp) : clr?.GetValue(obj);
                if (collection != null && TryAdd(collection, value))
                    return;
            }
            var converted = ConvertTo(value, propType, new MemberInfo[] { clr, getter }, e);
            if (bp != null)
                ((BindableObject)obj).SetValue(bp, converted);
            else if (setter != null)
                setter.Invoke(null, new[] { obj, converted });
            else if (clr.CanWrite)
                clr.SetValue(obj, converted);
            else
                throw new InvalidOperationException(name + " is read-only on " + obj.GetType().FullName);
        }

        static bool TryAdd(object collection, object value)
        {
            if (collection is IList list && !list.IsReadOnly && !list.IsFixedSize)
            {
                list.Add(value);
                return true;
            }
            foreach (var i in collection.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)))
            {
                if (i.GetGenericArguments()[0].IsInstanceOfType(value))
                {
                    i.GetMethod("Add").Invoke(collection, new[] { value });
                    return true;
                }
            }
            return false;
        }

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && typeof(BindableProperty).IsAssignableFrom(f.FieldType))
                    return (BindableProperty)f.GetValue(null);
            }
            return null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null)
                    return p;
            }
            return null;
        }

        static bool IsOnPlatform(Type t) => t != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(OnPlatform<>);

        // --- markup extensions: {Name positional, Prop=value, Prop={Nested}, Prop='quoted, text'}
        object ProvideMarkup(string text, XElement e, object target, object property)
        {
            int pos = 0;
            current = e;
            var value = ParseMarkup(text, ref pos, e);
            TargetObject = target;
            TargetProperty = property;
            return value is IMarkupExtension ext ? ext.ProvideValue(this) : value;
        }

        object ParseMarkup(string s, ref int pos, XElement e)
        {
            pos++; // '{'
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '}' && s[pos] != ',')
                pos++;
            var typeName = s.Substring(start, pos - start);
            int colon = typeName.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(typeName.Substring(0, colon));
            var local = typeName.Substring(colon + 1);
            var type = TryResolve(ns, local + "Extension", 0, e) ?? ResolveType(ns + local, e);
            var ext = Activator.CreateInstance(type);
            bool first = true;
            while (pos < s.Length && s[pos] != '}')
            {
                if (s[pos] == ',' || char.IsWhiteSpace(s[pos]))
                {
                    pos++;
                    continue;
                }
                string member = null;
                int save = pos;
                while (pos < s.Length && s[pos] != '=' && s[pos] != ',' && s[pos] != '}' && s[pos] != '{' && s[pos] != '\'')
                    pos++;
                if (pos < s.Length && s[pos] == '=')
                {
                    member = s.Substring(save, pos - save).Trim();
                    pos++;
                    while (char.IsWhiteSpace(s[pos]))
                        pos++;
                }
                else
                {
                    pos = save;
                }
                if (member == null)
                {
                    if (!first)
                        throw new FormatException("Positional argument after named ones in " + s);
                    member = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().First().Name;
                }
                first = false;
                var p = FindProperty(type, member) ?? throw new MissingMemberException(type.FullName, member);
                object value;
                if (s[pos] == '{')
                {
                    var nested = ParseMarkup(s, ref pos, e);
                    TargetObject = ext;
                    TargetProperty = p;
                    value = nested is IMarkupExtension m ? m.ProvideValue(this) : nested;
                }
                else if (s[pos] == '\'' || s[pos] == '"')
                {
                    int end = s.IndexOf(s[pos], pos + 1);
                    value = s.Substring(pos + 1, end - pos - 1);
                    pos = end + 1;
                }
                else
                {
                    int vs = pos;
                    while (pos < s.Length && s[pos] != ',' && s[pos] != '}')
                        pos++;
                    value = s.Substring(vs, pos - vs).Trim();
                }
                p.SetValue(ext, ConvertTo(value, p.PropertyType, new MemberInfo[] { p }, e));
            }
            pos++; // '}'
            return ext;
        }

        // --- resources
        internal bool TryFindResource(string key, out object value)
        {
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                var resources = FindProperty(ancestors[i].GetType(), "Resources")?.GetValue(ancestors[i]) as IDictionary<string, object>;
                if (resources != null && resources.TryGetValue(key, out value))
                    return true;
            }
            for (int i = building.Count - 1; i >= 0; i--)
            {
                if (building[i].TryGetValue(key, out value))
                    return true;
            }
            return TryAppResource(key, out value);
        }

        internal static bool TryAppResource(string key, out object value)
        {
            value = null;
            IDictionary<string, object> resources = Application.Current?.Resources;
            return resources != null && resources.TryGetValue(key, out value);
        }

        // --- types
        internal Type ResolveTypeName(string qualified) => ResolveTypeName(qualified, current);

        Type ResolveTypeName(string qualified, XElement e)
        {
            int colon = qualified.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ResolveType(ns + qualified.Substring(colon + 1), e);
        }

        Type ResolveType(XName name, XElement e)
        {
            var typeArgs = name == e.Name ? (string)e.Attribute(XName.Get("TypeArguments", XNs)) : null;
            var args = typeArgs?.Split(',').Select(a => ResolveTypeName(a.Trim(), e)).ToArray();
            var type = TryResolve(name.Namespace, name.LocalName, args?.Length ?? 0, e)
                ?? throw new TypeLoadException("XAML type not found: " + name);
            return args == null ? type : type.MakeGenericType(args);
        }

        Type TryResolve(XNamespace ns, string name, int arity, XElement e)
        {
            var uri = ns.NamespaceName;
            var key = uri + "|" + name + "|" + arity;
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(key, out var cached))
                    return cached;
                string[] clrNamespaces;
                string assemblyName = null;
                if (uri == FormsNs)
                    clrNamespaces = new[] { "Xamarin.Forms", "Xamarin.Forms.Xaml" };
                else if (uri == XNs || uri == "http://schemas.microsoft.com/winfx/2006/xaml")
                    clrNamespaces = new[] { "System", "Xamarin.Forms.Xaml" };
                else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
                {
                    var parts = uri.Substring(14).Split(';');
                    clrNamespaces = new[] { parts[0].Trim() };
                    assemblyName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal))?.Substring(9);
                }
                else
                    return null;
                var fullNames = clrNamespaces.Select(n => n + "." + name + (arity > 0 ? "`" + arity : "")).ToArray();
                Type found = null;
                if (assemblyName != null)
                {
                    try { Assembly.Load(new AssemblyName(assemblyName)); }
                    catch (Exception ex) when (ex is System.IO.IOException || ex is BadImageFormatException) { }
                }
                for (int pass = 0; pass < 2 && found == null; pass++)
                {
                    if (pass == 1)
                        LoadReferencedAssemblies();
                    found = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => fullNames.Select(f => a.GetType(f, false)))
                        .FirstOrDefault(t => t != null);
                }
                TypeCache[key] = found;
                return found;
            }
        }

        // Loads every assembly reachable from the loaded ones, so clr-namespace types resolve whatever assembly holds them.
        static void LoadReferencedAssemblies()
        {
            var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (queue.Count > 0)
            {
                foreach (var reference in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(reference.Name))
                        continue;
                    try { queue.Enqueue(Assembly.Load(reference)); }
                    catch (Exception ex) when (ex is System.IO.IOException || ex is BadImageFormatException) { }
                }
            }
        }

        // --- conversion of literals and markup results to a property type
        internal object ConvertTo(object value, Type type, MemberInfo[] members, XElement e)
        {
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value))
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
                return value;
            var implicitOp = FindImplicit(value.GetType(), type);
            if (value is string s)
            {
                var converter = (members ?? new MemberInfo[0]).Where(m => m != null).Select(ConverterOf).FirstOrDefault(c => c != null) ?? ConverterOf(type);
                if (converter != null)
                    return ConvertTo(converter.GetMethod("ConvertFromInvariantString", new[] { typeof(string) }).Invoke(Activator.CreateInstance(converter), new object[] { s }), type, null, e);
                if (type.IsEnum)
                    return Enum.Parse(type, s, true);
                if (type == typeof(Type))
                    return ResolveTypeName(s, e);
                if (type == typeof(BindableProperty))
                    return ResolveBindableProperty(s, e);
                if (type.IsAssignableFrom(typeof(List<string>)))
                    return s.Split(',').Select(p => p.Trim()).ToList();
                if (type == typeof(double) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Enum.TryParse(s, out NamedSize size))
                    return Device.GetNamedSize(size, ancestors.LastOrDefault()?.GetType() ?? typeof(Label));
                if (typeof(IConvertible).IsAssignableFrom(type))
                    return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
                var named = type.GetField(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                    ?? type.GetProperty(s, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (named != null && type.IsInstanceOfType(named))
                    return named;
                if (implicitOp != null)
                    return implicitOp.Invoke(null, new object[] { s });
            }
            else if (implicitOp != null)
                return implicitOp.Invoke(null, new[] { value });
            else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            else if (type == typeof(string))
                return value.ToString();
            throw new InvalidCastException("Cannot convert '" + value + "' to " + type.FullName);
        }

        static MethodInfo FindImplicit(Type from, Type to) =>
            from.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(to.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && to.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        // [TypeConverter(typeof(X))] (Xamarin.Forms' or System.ComponentModel's) on a type, a property or an attached Get method.
        static Type ConverterOf(MemberInfo member)
        {
            foreach (var a in member.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "TypeConverterAttribute")
                    continue;
                var name = a.GetType().GetProperty("ConverterTypeName")?.GetValue(a) as string;
                var t = a.GetType().GetProperty("ConverterType")?.GetValue(a) as Type ?? (name == null ? null : Type.GetType(name));
                if (t != null)
                    return t;
            }
            return null;
        }

        // Setter.Property: "Owner.Name" or "Name" on the TargetType of the enclosing Style or trigger.
        BindableProperty ResolveBindableProperty(string s, XElement e)
        {
            int dot = s.LastIndexOf('.');
            var owner = dot > 0 ? ResolveTypeName(s.Substring(0, dot), e)
                : ancestors.AsEnumerable().Reverse().Select(a => FindProperty(a.GetType(), "TargetType")?.GetValue(a) as Type).FirstOrDefault(t => t != null);
            return FindBindableProperty(owner, s.Substring(dot + 1)) ?? throw new MissingMemberException(owner?.FullName, s);
        }
    }
}
