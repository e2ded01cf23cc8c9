// A stand-in for the Windows Phone platform: the run-time XAML reader behind Application.LoadComponent
// and DataTemplate.LoadContent. It builds the element tree of an embedded XAML file onto its
// component: element names resolved by XML namespace (the presentation namespace to the Silverlight
// and phone namespaces of this assembly, clr-namespace: prefixes to that namespace in any loaded
// assembly), attribute text converted to the property's type, attached properties through the
// owner's static SetX, events wired to the component's methods, x:Name into the name scope,
// x:Key/x:Name into Resources, content properties, property elements, {StaticResource},
// {Binding}, {x:Null}. DataTemplates keep their XAML and are built per item.
// Unknown plain attributes and unknown attached properties are skipped (they only style).

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
	/// <summary>
	/// Names the property that an element's XAML content goes to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// Thrown when XAML cannot be built.
	/// </summary>
	public class XamlParseException : Exception
	{
		public XamlParseException(string message)
			: base(message)
		{
		}

		public XamlParseException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	internal static class XamlLoader
	{
		private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
		private const string ClientNamespace = "http://schemas.microsoft.com/client/2007";
		private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

		/// <summary>
		/// The CLR namespaces the presentation XML namespace stands for.
		/// </summary>
		private static readonly string[] s_presentationNamespaces = new string[]
		{
			"System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
			"System.Windows.Media.Animation", "System.Windows.Data", "System.Windows.Input", "System.Windows.Navigation",
			"Microsoft.Phone.Controls", "Microsoft.Phone.Shell"
		};

		private static readonly Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>();

		/// <summary>
		/// What the building of one XAML file (or one template) needs.
		/// </summary>
		private sealed class Context
		{
			/// <summary>
			/// The x:Class object whose methods handle the events.
			/// </summary>
			public object Component;

			public NameScope NameScope;

			/// <summary>
			/// The objects being built, outermost first (their Resources are searched by {StaticResource}).
			/// </summary>
			public List<object> Stack;

			public Context Clone(NameScope scope)
			{
				return new Context() { Component = Component, NameScope = scope, Stack = new List<object>(Stack) };
			}
		}

		/// <summary>
		/// A DataTemplate's unbuilt content and where it was defined.
		/// </summary>
		internal sealed class TemplateContent
		{
			public XElement Element;

			internal object ContextObject;
		}

		#region Loading

		public static void LoadComponent(object component, Uri resourceLocator)
		{
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}
			XElement root = ReadXaml(resourceLocator, component.GetType().Assembly);
			Context context = new Context() { Component = component, NameScope = new NameScope(), Stack = new List<object>() };
			FrameworkElement element = component as FrameworkElement;
			if (element != null)
			{
				element.NameScope = context.NameScope;
			}
			try
			{
				Fill(component, root, context);
			}
			catch (XamlParseException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new XamlParseException(resourceLocator + ": " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Builds a DataTemplate's content: a new element tree with its own name scope.
		/// </summary>
		internal static DependencyObject LoadTemplate(TemplateContent content)
		{
			Context context = ((Context)content.ContextObject).Clone(new NameScope());
			object built = Create(content.Element, context);
			FrameworkElement root = built as FrameworkElement;
			if (root != null)
			{
				root.NameScope = context.NameScope;
			}
			return built as DependencyObject;
		}

		/// <summary>
		/// The XAML text of an embedded resource: "/Assembly;component/Path.xaml" or "/Path.xaml".
		/// </summary>
		internal static XElement ReadXaml(Uri uri, Assembly fallback)
		{
			string text = uri.OriginalString;
			Assembly assembly = fallback;
			string path = text.TrimStart('/');
			int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
			if (component >= 0)
			{
				string assemblyName = path.Substring(0, component);
				path = path.Substring(component + ";component/".Length);
				Assembly named = FindAssembly(assemblyName);
				if (named != null)
				{
					assembly = named;
				}
			}
			Stream stream = OpenResource(assembly, path);
			if (stream == null)
			{
				throw new XamlParseException("No embedded XAML '" + path + "' in " + assembly.GetName().Name);
			}
			using (stream)
			{
				return XDocument.Load(stream).Root;
			}
		}

		/// <summary>
		/// The embedded XAML resource of a path ("TaskPage.xaml", "Views/X.xaml"), or null.
		/// </summary>
		internal static Stream OpenResource(Assembly assembly, string path)
		{
			path = path.Replace('\\', '/').TrimStart('/');
			int query = path.IndexOf('?');
			if (query >= 0)
			{
				path = path.Substring(0, query);
			}
			// XAML is read from the assembly's manifest resources, matched by exact path or by a
			// dotted-name suffix ignoring case, unlike Silverlight, which reads component XAML
			// from the assembly's compiled .g.resources.
			Stream stream = assembly.GetManifestResourceStream(path);
			if (stream != null)
			{
				return stream;
			}
			string dotted = path.Replace('/', '.');
			foreach (string name in assembly.GetManifestResourceNames())
			{
				if (string.Equals(name, path, StringComparison.OrdinalIgnoreCase) || string.Equals(name, dotted, StringComparison.OrdinalIgnoreCase) || name.EndsWith("." + dotted, StringComparison.OrdinalIgnoreCase))
				{
					return assembly.GetManifestResourceStream(name);
				}
			}
			return null;
		}

		private static Assembly FindAssembly(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (string.Equals(assembly.GetName().Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return assembly;
				}
			}
			try
			{
				return Assembly.Load(new AssemblyName(name));
			}
			catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is BadImageFormatException)
			{
				return null;
			}
		}

		#endregion

		#region Elements

		/// <summary>
		/// Creates the object of an element and fills it.
		/// </summary>
		private static object Create(XElement element, Context context)
		{
			Type type = ResolveType(element.Name, context);
			if (type == typeof(string))
			{
				return element.Value;
			}
			if (type.IsValueType || type == typeof(Uri))
			{
				// <sys:Double>1</sys:Double>, <Color x:Key="...">#FF1BA1E2</Color>
				return XamlValues.FromString(element.Value.Trim(), type);
			}
			object instance;
			try
			{
				instance = Activator.CreateInstance(type);
			}
			catch (MissingMethodException ex)
			{
				throw new XamlParseException("Cannot create " + type.FullName + ": " + ex.Message, ex);
			}
			catch (TargetInvocationException ex)
			{
				throw new XamlParseException("Creating " + type.FullName + " failed: " + ex.InnerException.Message, ex.InnerException);
			}
			DataTemplate template = instance as DataTemplate;
			if (template != null)
			{
				XElement root = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
				template.Content = root == null ? null : new TemplateContent() { Element = root, ContextObject = context.Clone(context.NameScope) };
				ApplyAttributes(instance, element, context);
				return instance;
			}
			Fill(instance, element, context);
			return instance;
		}

		/// <summary>
		/// Sets an element's attributes, property elements and content onto instance.
		/// </summary>
		private static void Fill(object instance, XElement element, Context context)
		{
			context.Stack.Add(instance);
			try
			{
				ApplyAttributes(instance, element, context);
				foreach (XNode node in element.Nodes())
				{
					XElement child = node as XElement;
					if (child != null)
					{
						if (child.Name.LocalName.Contains("."))
						{
							ApplyPropertyElement(instance, child, context);
						}
						else
						{
							AddContent(instance, Create(child, context), child, context, false);
						}
					}
					else
					{
						XText text = node as XText;
						if (text != null && !string.IsNullOrWhiteSpace(text.Value))
						{
							AddContent(instance, text.Value.Trim(), null, context, true);
						}
					}
				}
			}
			finally
			{
				context.Stack.RemoveAt(context.Stack.Count - 1);
			}
		}

		/// <summary>
		/// Puts one content child (or text) into the element's content property.
		/// </summary>
		private static void AddContent(object instance, object child, XElement childElement, Context context, bool isText)
		{
			if (instance is ResourceDictionary)
			{
				AddResource((ResourceDictionary)instance, child, childElement);
				return;
			}
			PropertyInfo property = GetContentProperty(instance.GetType());
			if (property == null)
			{
				throw new XamlParseException(instance.GetType().Name + " takes no content (" + (isText ? "text" : childElement.Name.LocalName) + ")");
			}
			SetOrAdd(instance, property, child, childElement, context);
		}

		private static PropertyInfo GetContentProperty(Type type)
		{
			ContentPropertyAttribute attribute = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute), true);
			if (attribute == null)
			{
				return null;
			}
			return FindProperty(type, attribute.Name);
		}

		/// <summary>
		/// Sets a property to a child object, or adds the child when the property holds a collection.
		/// </summary>
		private static void SetOrAdd(object instance, PropertyInfo property, object child, XElement childElement, Context context)
		{
			Type type = property.PropertyType;
			if (typeof(ResourceDictionary).IsAssignableFrom(type))
			{
				ResourceDictionary dictionary = (ResourceDictionary)property.GetValue(instance);
				if (dictionary == null)
				{
					dictionary = new ResourceDictionary();
					property.SetValue(instance, dictionary);
				}
				ResourceDictionary given = child as ResourceDictionary;
				if (given != null)
				{
					foreach (KeyValuePair<object, object> entry in given)
					{
						dictionary[entry.Key] = entry.Value;
					}
				}
				else
				{
					AddResource(dictionary, child, childElement);
				}
				return;
			}
			bool isCollection = typeof(IList).IsAssignableFrom(type) || (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && FindAddMethod(type, child) != null);
			if (isCollection && !(child != null && type.IsInstanceOfType(child) && property.CanWrite))
			{
				object collection = property.GetValue(instance);
				if (collection == null)
				{
					throw new XamlParseException(instance.GetType().Name + "." + property.Name + " is null");
				}
				AddToCollection(collection, child);
				return;
			}
			if (!property.CanWrite)
			{
				throw new XamlParseException(instance.GetType().Name + "." + property.Name + " cannot be set");
			}
			property.SetValue(instance, ConvertChild(child, type, instance, property.Name));
		}

		private static object ConvertChild(object child, Type type, object instance, string name)
		{
			object converted;
			if (!XamlValues.TryConvert(child, type, out converted))
			{
				throw new XamlParseException("Cannot set " + instance.GetType().Name + "." + name + " to " + (child == null ? "null" : child.GetType().Name));
			}
			return converted;
		}

		private static void AddToCollection(object collection, object child)
		{
			IList list = collection as IList;
			if (list != null)
			{
				list.Add(child);
				return;
			}
			MethodInfo add = FindAddMethod(collection.GetType(), child);
			if (add == null)
			{
				throw new XamlParseException("Cannot add " + (child == null ? "null" : child.GetType().Name) + " to " + collection.GetType().Name);
			}
			add.Invoke(collection, new object[] { child });
		}

		/// <summary>
		/// A one-argument Add of a collection type (or of its interfaces) that takes the child.
		/// </summary>
		private static MethodInfo FindAddMethod(Type type, object child)
		{
			IEnumerable<MethodInfo> methods = type.GetMethods();
			if (type.IsInterface)
			{
				methods = methods.Concat(type.GetInterfaces().SelectMany(i => i.GetMethods()));
			}
			return methods.FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && (child == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(child)));
		}

		/// <summary>
		/// Adds a resource under its x:Key, else its x:Name.
		/// </summary>
		private static void AddResource(ResourceDictionary dictionary, object value, XElement element)
		{
			string key = element == null ? null : ((string)element.Attribute(XName.Get("Key", XamlNamespace)) ?? (string)element.Attribute(XName.Get("Name", XamlNamespace)));
			if (key == null)
			{
				Style style = value as Style;
				if (style != null && style.TargetType != null)
				{
					dictionary[style.TargetType] = value;
					return;
				}
				throw new XamlParseException("A resource needs x:Key or x:Name (" + (element == null ? "text" : element.Name.LocalName) + ")");
			}
			dictionary[key] = value;
		}

		/// <summary>
		/// &lt;Owner.Property&gt;: the instance's own property, else an attached property of Owner.
		/// </summary>
		private static void ApplyPropertyElement(object instance, XElement element, Context context)
		{
			string local = element.Name.LocalName;
			int dot = local.LastIndexOf('.');
			string ownerName = local.Substring(0, dot);
			string propertyName = local.Substring(dot + 1);
			Type owner = ResolveType(XName.Get(ownerName, element.Name.NamespaceName), context);

			string text = element.Nodes().OfType<XText>().Select(t => t.Value.Trim()).FirstOrDefault(t => t.Length > 0);
			PropertyInfo property = owner.IsInstanceOfType(instance) ? FindProperty(instance.GetType(), propertyName) : null;
			if (property != null)
			{
				if (text != null && !element.HasElements)
				{
					property.SetValue(instance, XamlValues.FromString(text, property.PropertyType));
					return;
				}
				// one child at a time, so a resource can use the ones declared before it
				foreach (XElement child in element.Elements())
				{
					SetOrAdd(instance, property, Create(child, context), child, context);
				}
				return;
			}

			List<KeyValuePair<object, XElement>> children = new List<KeyValuePair<object, XElement>>();
			foreach (XElement child in element.Elements())
			{
				children.Add(new KeyValuePair<object, XElement>(Create(child, context), child));
			}
			MethodInfo getter = owner.GetMethod("Get" + propertyName, BindingFlags.Public | BindingFlags.Static);
			MethodInfo setter = owner.GetMethod("Set" + propertyName, BindingFlags.Public | BindingFlags.Static);
			if (getter != null && typeof(IList).IsAssignableFrom(getter.ReturnType) && (setter == null || children.Count != 1 || !setter.GetParameters()[1].ParameterType.IsInstanceOfType(children[0].Key)))
			{
				IList list = (IList)getter.Invoke(null, new object[] { instance });
				foreach (KeyValuePair<object, XElement> child in children)
				{
					list.Add(child.Key);
				}
				return;
			}
			if (setter != null)
			{
				object value = children.Count > 0 ? children[0].Key : text;
				setter.Invoke(null, new object[] { instance, ConvertChild(value, setter.GetParameters()[1].ParameterType, instance, local) });
				return;
			}
			throw new XamlParseException("Unknown property element " + local + " on " + instance.GetType().Name);
		}

		#endregion

		#region Attributes

		private static void ApplyAttributes(object instance, XElement element, Context context)
		{
			foreach (XAttribute attribute in element.Attributes())
			{
				if (attribute.IsNamespaceDeclaration)
				{
					continue;
				}
				string ns = attribute.Name.NamespaceName;
				string name = attribute.Name.LocalName;
				if (ns == XamlNamespace)
				{
					if (name == "Name")
					{
						SetName(instance, attribute.Value, context);
					}
					continue;
				}
				if (ns.Length > 0 && ns != PresentationNamespace && ns != ClientNamespace && !ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
				{
					// design-time and markup-compatibility attributes (d:, mc:)
					continue;
				}
				if (name.Contains("."))
				{
					ApplyAttachedAttribute(instance, attribute, context);
					continue;
				}
				ApplyMember(instance, name, attribute.Value, context);
			}
		}

		private static void SetName(object instance, string name, Context context)
		{
			context.NameScope.Register(name, instance);
			PropertyInfo property = FindProperty(instance.GetType(), "Name");
			if (property != null && property.PropertyType == typeof(string) && property.CanWrite)
			{
				property.SetValue(instance, name);
			}
		}

		/// <summary>
		/// A plain attribute: an event (wired to the component's method) or a property.
		/// </summary>
		private static void ApplyMember(object instance, string name, string value, Context context)
		{
			Type type = instance.GetType();
			EventInfo eventInfo = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
			if (eventInfo != null)
			{
				eventInfo.AddEventHandler(instance, CreateHandler(eventInfo.EventHandlerType, value, context));
				return;
			}
			PropertyInfo property = FindProperty(type, name);
			// An attribute with no matching public event or property is dropped silently here,
			// unlike Silverlight, which fails the load with a XamlParseException for an unknown
			// attribute.
			if (property == null)
			{
				// a styling attribute this stand-in does not keep
				return;
			}
			if (name == "Name" && instance is FrameworkElement)
			{
				SetName(instance, value, context);
				return;
			}
			object result;
			if (TryMarkupExtension(instance, property, value, context, out result))
			{
				return;
			}
			if (!property.CanWrite)
			{
				throw new XamlParseException(type.Name + "." + name + " cannot be set");
			}
			property.SetValue(instance, XamlValues.FromString(value, property.PropertyType));
		}

		/// <summary>
		/// Grid.Row="1", shell:SystemTray.IsVisible="True": the owner's static SetX, else the instance's own property.
		/// </summary>
		private static void ApplyAttachedAttribute(object instance, XAttribute attribute, Context context)
		{
			string local = attribute.Name.LocalName;
			int dot = local.LastIndexOf('.');
			string ownerName = local.Substring(0, dot);
			string propertyName = local.Substring(dot + 1);
			string ns = attribute.Name.NamespaceName.Length == 0 ? PresentationNamespace : attribute.Name.NamespaceName;
			Type owner = TryResolveType(XName.Get(ownerName, ns), context);
			// An owner type that cannot be resolved, or one with no fitting public static SetX
			// below, drops the attribute silently, whereas Silverlight reports an unknown attached
			// property as a parse error.
			if (owner == null)
			{
				return;
			}
			if (owner.IsInstanceOfType(instance) && FindProperty(instance.GetType(), propertyName) != null)
			{
				ApplyMember(instance, propertyName, attribute.Value, context);
				return;
			}
			MethodInfo setter = owner.GetMethod("Set" + propertyName, BindingFlags.Public | BindingFlags.Static);
			if (setter == null || setter.GetParameters().Length != 2 || !setter.GetParameters()[0].ParameterType.IsInstanceOfType(instance))
			{
				return;
			}
			Type valueType = setter.GetParameters()[1].ParameterType;
			object value = attribute.Value;
			if (value.ToString().StartsWith("{", StringComparison.Ordinal) && !value.ToString().StartsWith("{}", StringComparison.Ordinal))
			{
				MarkupExtension extension = MarkupExtension.Parse(attribute.Value);
				if (extension.Name == "Binding")
				{
					// e.g. Canvas.Top="{Binding ...}": bound through the owner's attached property.
					FieldInfo field = owner.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static);
					if (field != null && instance is DependencyObject)
					{
						BindingExpression.Attach((DependencyObject)instance, (DependencyProperty)field.GetValue(null), null, CreateBinding(extension, context), instance as FrameworkElement ?? NearestElement(context));
					}
					return;
				}
				value = EvaluateSimpleExtension(extension, context);
			}
			else if (value.ToString().StartsWith("{}", StringComparison.Ordinal))
			{
				value = value.ToString().Substring(2);
			}
			setter.Invoke(null, new object[] { instance, value is string ? XamlValues.FromString((string)value, valueType) : ConvertChild(value, valueType, instance, local) });
		}

		/// <summary>
		/// A handler for an event: the component's method of that name (any access), as the event's delegate type.
		/// </summary>
		private static Delegate CreateHandler(Type delegateType, string methodName, Context context)
		{
			object component = context.Component;
			if (component == null)
			{
				throw new XamlParseException("No component to handle events with '" + methodName + "'");
			}
			ParameterInfo[] parameters = delegateType.GetMethod("Invoke").GetParameters();
			for (Type type = component.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name != methodName || method.GetParameters().Length != parameters.Length)
					{
						continue;
					}
					Delegate handler = Delegate.CreateDelegate(delegateType, component, method, false);
					if (handler != null)
					{
						return handler;
					}
				}
			}
			throw new XamlParseException(component.GetType().Name + " has no method " + methodName + " fitting " + delegateType.Name);
		}

		/// <summary>
		/// {StaticResource}, {Binding}, {x:Null}; "{}" escapes a literal brace. Returns false for plain text.
		/// </summary>
		private static bool TryMarkupExtension(object instance, PropertyInfo property, string value, Context context, out object result)
		{
			result = null;
			if (!value.StartsWith("{", StringComparison.Ordinal))
			{
				return false;
			}
			if (value.StartsWith("{}", StringComparison.Ordinal))
			{
				property.SetValue(instance, XamlValues.FromString(value.Substring(2), property.PropertyType));
				return true;
			}
			MarkupExtension extension = MarkupExtension.Parse(value);
			if (extension.Name == "Binding")
			{
				Binding binding = CreateBinding(extension, context);
				DependencyProperty dp = FindDependencyProperty(instance.GetType(), property.Name);
				DependencyObject target = instance as DependencyObject;
				if (target == null)
				{
					throw new XamlParseException("{Binding} on " + instance.GetType().Name + ", which is not a DependencyObject");
				}
				if (dp == null && !property.CanWrite)
				{
					throw new XamlParseException(instance.GetType().Name + "." + property.Name + " cannot be bound");
				}
				// A property with no matching XxxProperty field is bound through its CLR setter
				// here; in Silverlight a binding target must be a dependency property, so such
				// markup does not load.
				BindingExpression.Attach(target, dp, dp == null ? property : null, binding, instance as FrameworkElement ?? NearestElement(context));
				return true;
			}
			// {TemplateBinding} is accepted but sets nothing, so the property keeps its default;
			// in Silverlight it ties the property to the matching property of the templated
			// control.
			if (extension.Name == "TemplateBinding")
			{
				return true;
			}
			result = EvaluateSimpleExtension(extension, context);
			// A {StaticResource} that yields null leaves the property untouched, and so does a
			// found value that does not convert (below); Silverlight instead fails the load when a
			// static resource key cannot be found.
			if (result == null && extension.Name == "StaticResource")
			{
				// an unknown theme resource: left at the property's default
				return true;
			}
			object converted;
			if (!XamlValues.TryConvert(result, property.PropertyType, out converted))
			{
				if (extension.Name == "StaticResource")
				{
					return true;
				}
				throw new XamlParseException("Cannot set " + instance.GetType().Name + "." + property.Name + " from " + value);
			}
			property.SetValue(instance, converted);
			return true;
		}

		private static object EvaluateSimpleExtension(MarkupExtension extension, Context context)
		{
			switch (extension.Name)
			{
				case "StaticResource":
					return FindResource(extension.Positional.Count > 0 ? extension.Positional[0] : extension.Get("ResourceKey"), context);
				case "x:Null":
				case "Null":
					return null;
				default:
					throw new XamlParseException("Unknown markup extension {" + extension.Name + "}");
			}
		}

		/// <summary>
		/// Only Path (or the first positional value), Mode, ElementName and Source are read;
		/// Converter, ConverterParameter and every other named setting are ignored here, though
		/// Silverlight's Binding extension applies them.
		/// </summary>
		private static Binding CreateBinding(MarkupExtension extension, Context context)
		{
			Binding binding = new Binding(extension.Positional.Count > 0 ? extension.Positional[0] : (extension.Get("Path") ?? string.Empty));
			string mode = extension.Get("Mode");
			if (mode != null)
			{
				binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode, true);
			}
			binding.ElementName = extension.Get("ElementName");
			string source = extension.Get("Source");
			if (source != null)
			{
				binding.Source = source.StartsWith("{", StringComparison.Ordinal) ? EvaluateSimpleExtension(MarkupExtension.Parse(source), context) : source;
			}
			return binding;
		}

		/// <summary>
		/// {StaticResource key}: the Resources of the objects being built, innermost first, then the
		/// application's; null when nobody has it.
		/// </summary>
		private static object FindResource(string key, Context context)
		{
			for (int i = context.Stack.Count - 1; i >= 0; i--)
			{
				FrameworkElement element = context.Stack[i] as FrameworkElement;
				if (element != null && element.HasResources && element.Resources.Contains(key))
				{
					return element.Resources[key];
				}
				ResourceDictionary dictionary = context.Stack[i] as ResourceDictionary;
				if (dictionary != null && dictionary.Contains(key))
				{
					return dictionary[key];
				}
				Application app = context.Stack[i] as Application;
				if (app != null && app.Resources != null && app.Resources.Contains(key))
				{
					return app.Resources[key];
				}
			}
			if (Application.Current != null && Application.Current.Resources != null)
			{
				return Application.Current.Resources[key];
			}
			return null;
		}

		private static FrameworkElement NearestElement(Context context)
		{
			for (int i = context.Stack.Count - 1; i >= 0; i--)
			{
				FrameworkElement element = context.Stack[i] as FrameworkElement;
				if (element != null)
				{
					return element;
				}
			}
			return null;
		}

		#endregion

		#region Types and members

		private static PropertyInfo FindProperty(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				PropertyInfo property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null && property.GetIndexParameters().Length == 0)
				{
					return property;
				}
			}
			return null;
		}

		internal static DependencyProperty FindDependencyProperty(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
				if (field != null && field.FieldType == typeof(DependencyProperty))
				{
					return (DependencyProperty)field.GetValue(null);
				}
			}
			return null;
		}

		private static Type ResolveType(XName name, Context context)
		{
			Type type = TryResolveType(name, context);
			if (type == null)
			{
				throw new XamlParseException("Unknown element type " + name.LocalName + " in " + (name.NamespaceName.Length == 0 ? "the default namespace" : name.NamespaceName));
			}
			return type;
		}

		/// <summary>
		/// The CLR type of an element name: the presentation namespace stands for the Silverlight and
		/// phone namespaces; "clr-namespace:X;assembly=Y" for namespace X in any loaded assembly.
		/// </summary>
		private static Type TryResolveType(XName name, Context context)
		{
			string ns = name.NamespaceName;
			string key = ns + "|" + name.LocalName;
			Type type;
			lock (s_typeCache)
			{
				if (s_typeCache.TryGetValue(key, out type))
				{
					return type;
				}
			}
			if (ns.Length == 0 || ns == PresentationNamespace || ns == ClientNamespace)
			{
				Assembly own = typeof(XamlLoader).Assembly;
				foreach (string clrNamespace in s_presentationNamespaces)
				{
					type = own.GetType(clrNamespace + "." + name.LocalName);
					if (type != null)
					{
						break;
					}
				}
			}
			else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
			{
				string clrNamespace = ns.Substring("clr-namespace:".Length);
				string assemblyName = null;
				int semicolon = clrNamespace.IndexOf(';');
				if (semicolon >= 0)
				{
					string rest = clrNamespace.Substring(semicolon + 1).Trim();
					clrNamespace = clrNamespace.Substring(0, semicolon).Trim();
					if (rest.StartsWith("assembly=", StringComparison.Ordinal))
					{
						assemblyName = rest.Substring("assembly=".Length);
					}
				}
				string fullName = clrNamespace + "." + name.LocalName;
				if (assemblyName == "mscorlib")
				{
					type = typeof(object).Assembly.GetType(fullName);
				}
				// The assembly= part is used only for mscorlib; any other clr-namespace is
				// searched in the component's assembly, then this one, then each loaded
				// non-dynamic assembly, so a type in an assembly not yet loaded is not found,
				// whereas Silverlight loads the named assembly.
				if (type == null && context != null && context.Component != null)
				{
					type = context.Component.GetType().Assembly.GetType(fullName);
				}
				if (type == null)
				{
					type = typeof(XamlLoader).Assembly.GetType(fullName);
				}
				if (type == null)
				{
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						if (!assembly.IsDynamic)
						{
							type = assembly.GetType(fullName);
							if (type != null)
							{
								break;
							}
						}
					}
				}
			}
			if (type != null)
			{
				lock (s_typeCache)
				{
					s_typeCache[key] = type;
				}
			}
			return type;
		}

		#endregion
	}

	/// <summary>
	/// A parsed "{Name positional, Key=Value, ...}" (values may nest braces).
	/// </summary>
	internal sealed class MarkupExtension
	{
		public string Name;
		public List<string> Positional = new List<string>();
		public Dictionary<string, string> Named = new Dictionary<string, string>(StringComparer.Ordinal);

		public string Get(string key)
		{
			string value;
			Named.TryGetValue(key, out value);
			return value;
		}

		public static MarkupExtension Parse(string text)
		{
			text = text.Trim();
			if (!text.StartsWith("{", StringComparison.Ordinal) || !text.EndsWith("}", StringComparison.Ordinal))
			{
				throw new XamlParseException("Bad markup extension: " + text);
			}
			string body = text.Substring(1, text.Length - 2).Trim();
			MarkupExtension result = new MarkupExtension();
			int space = 0;
			while (space < body.Length && !char.IsWhiteSpace(body[space]) && body[space] != ',')
			{
				space++;
			}
			result.Name = body.Substring(0, space);
			string rest = body.Substring(space);
			int depth = 0;
			int start = 0;
			List<string> parts = new List<string>();
			for (int i = 0; i < rest.Length; i++)
			{
				char c = rest[i];
				if (c == '{')
				{
					depth++;
				}
				else if (c == '}')
				{
					depth--;
				}
				else if (c == ',' && depth == 0)
				{
					parts.Add(rest.Substring(start, i - start));
					start = i + 1;
				}
			}
			parts.Add(rest.Substring(start));
			foreach (string raw in parts)
			{
				string part = raw.Trim();
				if (part.Length == 0)
				{
					continue;
				}
				int equals = part.IndexOf('=');
				int brace = part.IndexOf('{');
				if (equals > 0 && (brace < 0 || equals < brace))
				{
					result.Named[part.Substring(0, equals).Trim()] = Unquote(part.Substring(equals + 1).Trim());
				}
				else
				{
					result.Positional.Add(Unquote(part));
				}
			}
			return result;
		}

		private static string Unquote(string value)
		{
			if (value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
			{
				return value.Substring(1, value.Length - 2);
			}
			return value;
		}
	}
}
