// Stand-in only: builds the prefab templates Resources.Load returns (Unity reads them from the project's assets).
//
// Prefab file format: src/Resources/<path>.prefab, one statement a line, '#' starts a comment:
//   component TypeName                   a component on the root; the first one is the prefab's main component
//   child Path/To/Child TypeName...      a child object (path under the root, missing parents made) with zero or more components
//   ref Field.Path = Resource/Path       a serialized field of the main component set to what Resources.Load gives for that
//                                        path and the field's type (a prefab, or its component when the field is a component)
//   ref Child/Path:TypeName.Field = Resource/Path     the same for a component on a child ('.' is the root)
//   set Field.Path = value               a string/number/bool/enum field of the main component (or Child/Path:TypeName.Field);
//                                        for an array or List field, its values separated by commas; for a Vector2/3/4
//                                        field, its components separated by spaces; for a [Serializable] item with a
//                                        string field 'name' (a sprite collection's spriteDefinitions), a new one of that name
//   link Field.Path = Child/Path[, ...]  a field of the main component (or Child/Path:TypeName.Field) set to objects of this
//                                        prefab: the child's component of the field's type (of its element type for an array
//                                        or List field, one element per path), or the child itself for a GameObject
//   click Child/Path = MethodName        a click on the tk2dUIItem on that child (added if missing) calls MethodName on the main component
//   click Child/Path:TypeName = MethodName   the same, calling MethodName on that child's component of that type
//   none Field.Path                      a reference field of the main component (or Child/Path:TypeName.Field) left empty (None)
//                                        in the editor: it stays null and gets no blank default
//   inactive Child/Path                  that child starts inactive (unticked in the editor)
// The root is named after the path's last segment; with no component line (or no file) that segment names the main class.
// A template is not live (no lifecycle, not in RootObjects, not found by FindObjectOfType); its null serialized fields get
// the editor's defaults (EditorDefaults) over its own components; Instantiate clones it into the live world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	internal static class PrefabLoader
	{
		static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		static readonly HashSet<string> building = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static GameObject Load(string path, string file)
		{
			GameObject template;
			if (templates.TryGetValue(path, out template))
			{
				return template;
			}
			// A prefab whose ref lines lead back to itself loads as null in this stub, while Unity
			// allows a prefab to refer to itself.
			if (!building.Add(path))
			{
				Debug.LogError("Prefab " + path + " refers to itself");
				return null;
			}
			try
			{
				template = Build(path, file, file == null ? new string[0] : File.ReadAllLines(file));
			}
			finally
			{
				building.Remove(path);
			}
			templates[path] = template;
			return template;
		}

		static GameObject Build(string path, string file, string[] lines)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			PlayerLoop.BeginTemplate();
			try
			{
				GameObject root = new GameObject(name);
				Component main = null;
				List<string[]> later = new List<string[]>();
				for (int i = 0; i < lines.Length; i++)
				{
					string line = StripComment(lines[i]);
					if (line.Length == 0)
					{
						continue;
					}
					string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					string where = (file ?? path) + ":" + (i + 1) + ": ";
					if (words[0] == "component" && words.Length == 2)
					{
						Component c = Add(root, words[1], where);
						main = main ?? c;
					}
					else if (words[0] == "child" && words.Length >= 2)
					{
						GameObject child = Child(root, words[1]);
						for (int w = 2; w < words.Length; w++)
						{
							Add(child, words[w], where);
						}
					}
					else if (words[0] == "inactive" && words.Length == 2)
					{
						later.Add(new[] { words[0], words[1], "", where });
					}
					else if (words[0] == "none" && words.Length == 2)
					{
						later.Add(new[] { words[0], words[1], "", where });
					}
					else if ((words[0] == "ref" || words[0] == "set" || words[0] == "link" || words[0] == "click") && line.IndexOf('=') > 0)
					{
						int eq = line.IndexOf('=');
						later.Add(new[] { words[0], line.Substring(words[0].Length, eq - words[0].Length).Trim(), line.Substring(eq + 1).Trim(), where });
					}
					else
					{
						Debug.LogError(where + "cannot read '" + line + "'");
					}
				}
				if (main == null && ComponentClass(name) != null)
				{
					main = root.AddComponent(ComponentClass(name));
				}
				foreach (string[] s in later)
				{
					try
					{
						Apply(root, main, s[0], s[1], s[2]);
					}
					catch (Exception e)
					{
						Debug.LogError(s[3] + s[0] + " " + s[1] + ": " + e.Message);
					}
				}
				return root;
			}
			finally
			{
				PlayerLoop.EndTemplate();
			}
		}

		static string StripComment(string line)
		{
			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] == '#' && (i == 0 || char.IsWhiteSpace(line[i - 1])))
				{
					return line.Substring(0, i).Trim();
				}
			}
			return line.Trim();
		}

		static Component Add(GameObject go, string typeName, string where)
		{
			Type type = FindType(typeName);
			if (type == null)
			{
				Debug.LogError(where + "no component class " + typeName);
				return null;
			}
			return go.AddComponent(type);
		}

		static GameObject Child(GameObject root, string path)
		{
			Transform t = root.transform;
			foreach (string part in path.Split('/'))
			{
				if (part == "." || part.Length == 0)
				{
					continue;
				}
				Transform next = t.Find(part);
				if (next == null)
				{
					next = new GameObject(part).transform;
					next.SetParent(t, false);
				}
				t = next;
			}
			return t.gameObject;
		}

		// Done before the fields are filled, so that what a line sets gets no blank default.
		static void Apply(GameObject root, Component main, string keyword, string left, string right)
		{
			if (keyword == "inactive")
			{
				Child(root, left).SetActive(false);
				return;
			}
			if (keyword == "click")
			{
				string[] item = left.Split(':');
				GameObject button = Child(root, item[0]);
				Component handler = item.Length > 1 ? button.GetComponent(FindType(item[1])) : main;
				if (handler == null)
				{
					throw new InvalidOperationException("no handler component");
				}
				PlayerLoop.WireClick(button, handler, right);
				return;
			}
			Component target = main;
			string fieldPath = left;
			int colon = left.IndexOf(':');
			if (colon >= 0)
			{
				string rest = left.Substring(colon + 1);
				int dot = rest.IndexOf('.');
				Type type = FindType(rest.Substring(0, dot));
				target = type == null ? null : Child(root, left.Substring(0, colon)).GetComponent(type);
				fieldPath = rest.Substring(dot + 1);
			}
			if (target == null)
			{
				throw new InvalidOperationException("no such component");
			}
			object owner = target;
			string[] parts = fieldPath.Split('.');
			for (int i = 0; ; i++)
			{
				FieldInfo f = FindField(owner.GetType(), parts[i]);
				if (f == null)
				{
					throw new MissingFieldException(owner.GetType().Name, parts[i]);
				}
				if (i == parts.Length - 1 && keyword == "none")
				{
					f.SetValue(owner, null);
					EditorDefaults.LeaveEmpty(owner, f);
					return;
				}
				if (i == parts.Length - 1)
				{
					f.SetValue(owner, keyword == "ref" ? Reference(right, f.FieldType) : keyword == "link" ? Link(root, right, f.FieldType) : Parse(right, f.FieldType));
					return;
				}
				object next = f.GetValue(owner);
				if (next == null)
				{
					f.SetValue(owner, next = Activator.CreateInstance(f.FieldType, true));
				}
				owner = next;
			}
		}

		static object Reference(string path, Type type)
		{
			Object asset = Resources.Load(path, type);
			if (asset == null)
			{
				throw new InvalidOperationException("nothing to refer to at " + path);
			}
			return asset;
		}

		// The objects of the prefab at the child paths (see 'link').
		static object Link(GameObject root, string paths, Type type)
		{
			Type element = SerializedFields.ElementType(type);
			if (element == null)
			{
				return Linked(root, paths.Trim(), type);
			}
			string[] list = paths.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			IList items = type.IsArray ? Array.CreateInstance(element, list.Length) : (IList)Activator.CreateInstance(type);
			for (int i = 0; i < list.Length; i++)
			{
				object item = Linked(root, list[i].Trim(), element);
				if (type.IsArray)
				{
					items[i] = item;
				}
				else
				{
					items.Add(item);
				}
			}
			return items;
		}

		static object Linked(GameObject root, string path, Type type)
		{
			Transform t = root.transform;
			foreach (string part in path.Split('/'))
			{
				if (part == "." || part.Length == 0)
				{
					continue;
				}
				t = t.Find(part);
				if (t == null)
				{
					throw new InvalidOperationException("no child " + path);
				}
			}
			if (type == typeof(GameObject))
			{
				return t.gameObject;
			}
			Component c = t.gameObject.GetComponent(type);
			if (c == null)
			{
				throw new InvalidOperationException("no " + type.Name + " on " + path);
			}
			return c;
		}

		static object Parse(string value, Type type)
		{
			Type element = SerializedFields.ElementType(type);
			if (element != null)
			{
				string[] values = value.Split(',');
				IList items = type.IsArray ? Array.CreateInstance(element, values.Length) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < values.Length; i++)
				{
					object item = Parse(values[i].Trim(), element);
					if (type.IsArray)
					{
						items[i] = item;
					}
					else
					{
						items.Add(item);
					}
				}
				return items;
			}
			if (type == typeof(string))
			{
				return value;
			}
			FieldInfo named = SerializedFields.IsPlainSerializable(type) ? FindField(type, "name") : null;
			if (named != null && named.FieldType == typeof(string))
			{
				object item = Activator.CreateInstance(type, true);
				named.SetValue(item, value);
				return item;
			}
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4))
			{
				string[] parts = value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				float[] v = new float[4];
				for (int i = 0; i < parts.Length && i < 4; i++)
				{
					v[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
				}
				if (type == typeof(Vector2))
				{
					return new Vector2(v[0], v[1]);
				}
				return type == typeof(Vector3) ? (object)new Vector3(v[0], v[1], v[2]) : new Vector4(v[0], v[1], v[2], v[3]);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, value, true);
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					return f;
				}
			}
			return null;
		}

		// A MonoBehaviour class of that name, for a prefab with no file.
		internal static Type ComponentClass(string name)
		{
			Type t = FindType(name);
			return t != null && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract ? t : null;
		}

		// A component class by name (or full name) in any loaded assembly, the game's ('Multispin') first.
		internal static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found))
			{
				return found;
			}
			List<Assembly> assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			if (!assemblies.Exists(a => a.GetName().Name == "Multispin"))
			{
				try
				{
					assemblies.Add(Assembly.Load(new AssemblyName("Multispin")));
				}
				catch (Exception)
				{
				}
			}
			assemblies.Sort((a, b) => (a.GetName().Name == "Multispin" ? 0 : 1) - (b.GetName().Name == "Multispin" ? 0 : 1));
			foreach (Assembly a in assemblies)
			{
				string an = a.GetName().Name;
				if (found != null || a.IsDynamic || an.StartsWith("System") || an.StartsWith("Microsoft") || an == "netstandard" || an == "mscorlib")
				{
					continue;
				}
				Type[] all;
				try
				{
					all = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					all = e.Types;
				}
				found = Array.Find(all, t => t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t));
			}
			types[name] = found;
			return found;
		}

		internal static void Clear()
		{
			templates.Clear();
			types.Clear();
		}
	}
}
