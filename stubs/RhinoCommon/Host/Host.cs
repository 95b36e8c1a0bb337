// Stand-in for RhinoCommon (Rhino is the host; not served here): the host mechanics Rhino itself would perform.
//
// Rhino.Hosting.Host - used by the example host program and by tests:
//   PlugIn LoadPlugIn(Assembly assembly)  creates the assembly's PlugIn subclass, then one object of each public Command class
//       (registered by EnglishName), then calls OnLoad; a failed load prints its message and returns null.
//   Result RunCommand(string commandLine)  runs a registered command (or a built-in) with RhinoDoc.ActiveDoc; the words after
//       its name answer its prompts. "_" prefixes are ignored, a "-" prefix runs it scripted (RunMode.Scripted);
//       an unknown name prints "Unknown command: X" and returns Result.UnknownCommand.
//   RhinoApp.RunScript(string script, bool echo) runs a command-line script: each token is a command or an answer to a prompt
//       (a line of Rhino's command line is such a script).
//   void EnqueueInput(params string[] answers) answers for later command-line prompts (see Rhino.Input.Custom), in order;
//       ClearInput() drops those not used.
//   PlugIns, Commands                   the loaded plug-ins and the registered commands by English name.
//   void RaiseIdle()                    raises RhinoApp.Idle, as Rhino does when it has nothing to do.
//   List<OptionsDialogPage> OptionsPages(), DocumentPropertiesPages(RhinoDoc doc)
//       the pages the loaded plug-ins give Rhino's Options and Document Properties.
//   List<ObjectPropertiesPage> ShowObjectProperties(RhinoDoc doc)  the plug-ins' Properties panel pages that show for the
//       current selection, updated.
//   Saving (RhinoDoc.Save/WriteFile) calls each loaded plug-in's ShouldCallWriteDocument/WriteDocument, opening (RhinoDoc.Open/Create
//       from a template) its ReadDocument: the data travel in the file's plug-in data table, keyed by plug-in id.
//   void Shutdown()                     closes the panels, calls each plug-in's OnShutdown and forgets plug-ins and commands.
// Built-in commands: SelNone (clears the selection), SelDup (selects objects whose geometry repeats an earlier object's) and Delete
//   (deletes the selection).
using System.Reflection;
using System.Text.RegularExpressions;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino.Hosting
{
	public static class Host
	{
		static readonly Dictionary<string, Command> commands = new(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Func<RhinoDoc, Result>> builtIns = new(StringComparer.OrdinalIgnoreCase)
		{
			["SelNone"] = doc => { foreach (var o in doc.Objects) o.Select(false); return Result.Success; },
			["SelDup"] = SelectDuplicates,
			["Delete"] = DeleteSelected,
		};
		static readonly Dictionary<PlugIn, ObjectPropertiesPageCollection> propertyPages = new();
		/// <summary>The command-line buffer: scripts are put in front, answers queued for later prompts at the back.</summary>
		static readonly LinkedList<string> input = new();

		public static IReadOnlyList<PlugIn> PlugIns => PlugIn.Loaded;
		public static IReadOnlyDictionary<string, Command> Commands => commands;

		public static void EnqueueInput(params string[] answers) { foreach (var a in answers) input.AddLast(a); }
		public static void ClearInput() => input.Clear();

		internal static string NextInput()
		{
			if (input.First == null) return null;
			var token = input.First.Value;
			input.RemoveFirst();
			return token;
		}

		public static PlugIn LoadPlugIn(Assembly assembly)
		{
			Type[] types;
			try { types = assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
			var plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => t.IsSubclassOf(typeof(PlugIn)) && !t.IsAbstract), nonPublic: true);
			var added = new List<string>();
			foreach (var type in types.Where(t => t.IsPublic && !t.IsAbstract && t.IsSubclassOf(typeof(Command))))
			{
				var command = (Command)Activator.CreateInstance(type);
				commands[command.EnglishName] = command;
				added.Add(command.EnglishName);
			}
			PlugIn.Loaded.Add(plugIn);
			var message = "";
			if (plugIn.OnLoad(ref message) == LoadReturnCode.Success) return plugIn;
			RhinoApp.WriteLine($"Unable to load {plugIn.Name}: {message}");
			PlugIn.Loaded.Remove(plugIn);
			added.ForEach(name => commands.Remove(name));
			return null;
		}

		/// <summary>Runs one command line: the first word names the command, the words after it answer its prompts.</summary>
		public static Result RunCommand(string commandLine)
		{
			var tokens = Tokenize(commandLine);
			if (tokens.Count == 0) return Result.Nothing;
			var rest = Push(tokens.Skip(1).ToList());
			try { return Run(tokens[0]); }
			finally { Drop(rest); }
		}

		internal static bool RunScript(string script, bool echo)
		{
			var rest = Push(Tokenize(script));
			var ok = true;
			try
			{
				while (input.Count > rest)
				{
					var name = NextInput();
					if (name.TrimStart('_') is "" or "Enter" or "Cancel") continue;
					if (echo) RhinoApp.WriteLine($"Command: {name}");
					ok &= Run(name) != Result.UnknownCommand;
				}
			}
			finally { Drop(rest); }
			return ok;
		}

		static List<string> Tokenize(string line) => Regex.Matches(line ?? "", "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToList();

		/// <summary>Puts tokens in front of the buffer; returns the count of what was there before.</summary>
		static int Push(List<string> tokens)
		{
			var rest = input.Count;
			for (var i = tokens.Count - 1; i >= 0; i--) input.AddFirst(tokens[i]);
			return rest;
		}

		/// <summary>Drops what is left of the pushed tokens (as Rhino drops the rest of a script after a command ends it).</summary>
		static void Drop(int rest) { while (input.Count > rest) input.RemoveFirst(); }

		static Result Run(string name)
		{
			var bare = name.TrimStart('_');
			var mode = bare.StartsWith('-') ? RunMode.Scripted : RunMode.Interactive;
			bare = bare.TrimStart('-', '_');
			var doc = RhinoDoc.ActiveDoc;
			if (commands.TryGetValue(bare, out var command)) return command.RunCommand(doc, mode);
			if (builtIns.TryGetValue(bare, out var builtIn)) return builtIn(doc);
			RhinoApp.WriteLine($"Unknown command: {name}");
			return Result.UnknownCommand;
		}

		public static void RaiseIdle() => RhinoApp.OnIdle();

		public static List<OptionsDialogPage> OptionsPages()
		{
			var pages = new List<OptionsDialogPage>();
			foreach (var p in PlugIn.Loaded) p.OptionsDialogPages(pages);
			return pages;
		}

		public static List<OptionsDialogPage> DocumentPropertiesPages(RhinoDoc doc)
		{
			var pages = new List<OptionsDialogPage>();
			foreach (var p in PlugIn.Loaded) p.DocumentPropertiesDialogPages(doc, pages);
			return pages;
		}

		/// <summary>Rhino asks each plug-in for its property pages once and keeps them.</summary>
		static List<ObjectPropertiesPage> ObjectPropertiesPages()
		{
			foreach (var p in PlugIn.Loaded.Where(p => !propertyPages.ContainsKey(p)))
				p.ObjectPropertiesPages(propertyPages[p] = new ObjectPropertiesPageCollection());
			return propertyPages.Values.SelectMany(c => c).ToList();
		}

		public static List<ObjectPropertiesPage> ShowObjectProperties(RhinoDoc doc)
		{
			var shown = new List<ObjectPropertiesPage>();
			foreach (var page in ObjectPropertiesPages())
			{
				var e = new ObjectPropertiesPageEventArgs(doc);
				if (!page.ShouldDisplay(e)) continue;
				_ = page.PageControl;
				page.UpdatePage(e);
				shown.Add(page);
			}
			return shown;
		}

		/// <summary>Rhino's part in saving and opening: each plug-in's document data travels in the file's plug-in data table.</summary>
		static Host()
		{
			RhinoDoc.WriteDocumentData += (_, e) =>
			{
				foreach (var p in PlugIn.Loaded.Where(p => p.ShouldCallWriteDocument(e.WriteOptions)))
					e.File.PlugInData.Write(p.Id, archive => p.WriteDocument(e.Document, archive, e.WriteOptions));
			};
			RhinoDoc.ReadDocumentData += (_, e) =>
			{
				foreach (var data in e.File.PlugInData)
					if (PlugIn.Find(data.PlugInId) is { } p)
						e.File.PlugInData.TryRead(data, (_, archive) => { p.ReadDocument(e.Document, archive, e.ReadOptions); return true; });
			};
		}

		public static void Shutdown()
		{
			foreach (var r in Panels.Registered.Values)
				(r.Panel as IPanel)?.PanelClosing(RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0, false);
			foreach (var p in PlugIn.Loaded) p.OnShutdown();
			Panels.Registered.Clear();
			PlugIn.Loaded.Clear();
			propertyPages.Clear();
			commands.Clear();
			input.Clear();
		}

		static Result SelectDuplicates(RhinoDoc doc)
		{
			var seen = new HashSet<string>();
			var selected = doc.Objects.Where(o => !o.IsHidden && !o.IsLocked && !o.IsInstanceDefinitionGeometry && !seen.Add(Json.Serialize(o.Geometry))).Sum(o => o.Select(true));
			RhinoApp.WriteLine(selected == 0 ? "No duplicate objects found." : $"{selected} duplicate object(s) selected.");
			return Result.Success;
		}

		static Result DeleteSelected(RhinoDoc doc)
		{
			var deleted = doc.Objects.GetSelectedObjects(false, false).ToList().Count(o => doc.Objects.Delete(o, true));
			if (deleted > 0) RhinoApp.WriteLine($"{deleted} object(s) deleted.");
			return deleted > 0 ? Result.Success : Result.Nothing;
		}
	}
}
