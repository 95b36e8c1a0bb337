// Stand-in for RhinoCommon (Rhino is the host; not served here): command-line input, answered from the host's input queue.
// Each answer is one command-line token: an option name ("Purge", "Purge=Yes", "Style=Name"), a string,
// "" or "_Enter" (nothing) or "_Cancel". With no answer left, a prompt that accepts nothing gets Nothing, else Cancel.
using System.Drawing;
using Rhino.Hosting;

namespace Rhino.Input
{
	public enum GetResult { Cancel = 1, Nothing = 2, Option = 3, String = 12 }
}

namespace Rhino.Input.Custom
{
	public class OptionToggle
	{
		public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
		public bool CurrentValue { get; set; }
		internal string OffValue { get; }
		internal string OnValue { get; }
	}

	public class OptionColor
	{
		public OptionColor(Color initialValue) { CurrentValue = initialValue; }
		public Color CurrentValue { get; set; }
	}

	public class CommandLineOption
	{
		internal string[] ListValues;
		internal OptionToggle Toggle;
		internal OptionColor Color;
		public int Index { get; internal set; }
		public string EnglishName { get; internal set; }
		public int CurrentListOptionIndex { get; internal set; }
	}

	public class GetBaseClass
	{
		readonly List<CommandLineOption> options = new();
		bool acceptNothing, acceptString;
		string prompt, stringResult;
		CommandLineOption chosen;

		/// <summary>
		/// The prompt appears only in the unknown-option message here, while Rhino shows it on the
		/// command line whenever input is asked for.
		/// </summary>
		public void SetCommandPrompt(string prompt) => this.prompt = prompt;
		public void AcceptNothing(bool enable) => acceptNothing = enable;
		public void AcceptString(bool enable) => acceptString = enable;
		public void ClearCommandOptions() => options.Clear();
		public CommandLineOption Option() => chosen;
		public string StringResult() => stringResult;

		int Add(CommandLineOption option) { options.Add(option); return option.Index = options.Count; }
		public int AddOption(string englishOption, string englishOptionValue) => AddOption(englishOption, englishOptionValue, false);
		/// <summary>
		/// The option value and the hidden flag are ignored in this stub, unlike Rhino, which shows
		/// the value beside the option name and can hide the option.
		/// </summary>
		public int AddOption(string englishOption, string englishOptionValue, bool hiddenOption) => Add(new CommandLineOption { EnglishName = englishOption });
		public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => Add(new CommandLineOption { EnglishName = englishName, Toggle = toggleValue });
		public int AddOptionColor(string englishName, ref OptionColor colorValue) => Add(new CommandLineOption { EnglishName = englishName, Color = colorValue });
		public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) =>
			Add(new CommandLineOption { EnglishName = englishOptionName, ListValues = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex });
		public int AddOptionEnumList<T>(string englishOptionName, T defaultValue) where T : struct, IConvertible =>
			Add(new CommandLineOption { EnglishName = englishOptionName, ListValues = Enum.GetNames(typeof(T)), CurrentListOptionIndex = Array.IndexOf(Enum.GetNames(typeof(T)), defaultValue.ToString()) });
		public T GetSelectedEnumValue<T>() where T : struct, IConvertible => Enum.Parse<T>(chosen.ListValues[chosen.CurrentListOptionIndex]);

		static string Clean(string token) => token.TrimStart('_', '-');
		/// <summary>Option names and values are compared by their letters and digits, ignoring case (a name cannot hold spaces).</summary>
		static bool Same(string a, string b) => string.Equals(Key(a), Key(b), StringComparison.OrdinalIgnoreCase);
		static string Key(string s) => s == null ? null : string.Concat(s.Where(char.IsLetterOrDigit));

		GetResult Empty() => acceptNothing ? GetResult.Nothing : GetResult.Cancel;

		/// <summary>Reads answers until one is a result: an option, a string (when accepted), nothing or cancel.</summary>
		protected GetResult Read(bool stringsOnly, bool literal)
		{
			chosen = null; stringResult = null;
			while (true)
			{
				var token = Host.NextInput();
				if (token == null) return Empty();
				var word = Clean(token);
				if (!literal && word.Equals("Cancel", StringComparison.OrdinalIgnoreCase)) return GetResult.Cancel;
				if (!literal && (word.Length == 0 || word.Equals("Enter", StringComparison.OrdinalIgnoreCase))) return Empty();
				if (!literal && TryOption(word)) return GetResult.Option;
				if (stringsOnly || literal || acceptString) { stringResult = token; return GetResult.String; }
				RhinoApp.WriteLine($"Unknown command option \"{token}\". {prompt} ( {string.Join(" ", options.Select(Describe))} )");
			}
		}

		static string Describe(CommandLineOption o) =>
			o.Toggle != null ? $"{o.EnglishName}={(o.Toggle.CurrentValue ? o.Toggle.OnValue : o.Toggle.OffValue)}"
			: o.ListValues != null ? $"{o.EnglishName}={o.ListValues.ElementAtOrDefault(o.CurrentListOptionIndex)}" : o.EnglishName;

		bool TryOption(string word)
		{
			var eq = word.IndexOf('=');
			var name = eq < 0 ? word : word[..eq];
			var value = eq < 0 ? null : word[(eq + 1)..];
			var option = options.FirstOrDefault(o => Same(o.EnglishName, name));
			if (option == null) return false;
			if (option.Toggle is { } t)
				t.CurrentValue = value == null ? !t.CurrentValue : Same(value, t.OnValue);
			else if (option.ListValues != null)
			{
				value ??= Host.NextInput();
				var i = Array.FindIndex(option.ListValues, v => Same(v, value));
				if (i >= 0) option.CurrentListOptionIndex = i;
			}
			else if (option.Color != null && (value ?? Host.NextInput())?.Split(',') is { Length: 3 } rgb)
				option.Color.CurrentValue = System.Drawing.Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
			chosen = option;
			return true;
		}
	}

	public class GetOption : GetBaseClass
	{
		public GetResult Get() => Read(false, false);
	}

	public class GetString : GetBaseClass
	{
		public GetResult Get() => Read(true, false);
		public GetResult GetLiteralString() => Read(true, true);
	}
}
