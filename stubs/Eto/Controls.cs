// Stand-in for Eto.Forms (not served here): the common controls; change events fire on programmatic sets when the value really changes.
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Eto.Drawing;

namespace Eto.Forms
{
	public abstract class TextControl : CommonControl
	{
		string text = "";

		public virtual string Text
		{
			get => text;
			set
			{
				value ??= "";
				if (text == value) return;
				text = value;
				OnTextChanged(EventArgs.Empty);
			}
		}

		public Color TextColor { get; set; } = SystemColors.ControlText;
		public event EventHandler<EventArgs> TextChanged;
		protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);
	}

	public class Label : TextControl
	{
		public TextAlignment TextAlignment { get; set; }
		public VerticalAlignment VerticalAlignment { get; set; }
		public WrapMode Wrap { get; set; } = WrapMode.Word;
	}

	public class Button : TextControl
	{
		public event EventHandler<EventArgs> Click;
		public virtual void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
	}

	// Not part of Eto: the plug-in's image-only button, named in Eto.Forms by the code.
	public class ImageButton : Control
	{
		public Image Image { get; set; }
		public Image DisabledImage { get; set; }
		public event EventHandler<EventArgs> Click;
	}

	public class LinkButton : TextControl
	{
		public Command Command { get; set; }
		public event EventHandler<EventArgs> Click;

		// Raises Click, then executes the command.
		public void PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			Command?.Execute();
		}
	}

	public class Command
	{
		readonly EventHandler<EventArgs> execute;

		public Command(EventHandler<EventArgs> execute) { this.execute = execute; }

		public object CommandParameter { get; set; }
		public void Execute() => execute?.Invoke(this, EventArgs.Empty);
	}

	public class CheckBox : TextControl
	{
		bool? isChecked = false;

		public bool? Checked
		{
			get => isChecked;
			set { if (isChecked == value) return; isChecked = value; CheckedChanged?.Invoke(this, EventArgs.Empty); }
		}

		public bool ThreeState { get; set; }
		public event EventHandler<EventArgs> CheckedChanged;
	}

	/// <summary>
	/// Empty here: there is no Checked state and no CheckedChanged event, both of which Eto's
	/// RadioButton has.
	/// </summary>
	public class RadioButton : TextControl { }

	public struct Range<T>
	{
		public Range(T start, T end) { Start = start; End = end; }
		public T Start { get; set; }
		public T End { get; set; }
	}

	public static class RangeExtensions
	{
		// Ranges are inclusive: an empty range ends one before its start.
		public static int Length(this Range<int> range) => range.End - range.Start + 1;
	}

	// Only user typing raises TextChanging; nothing types here.
	public class TextChangingEventArgs : CancelEventArgs
	{
		public string NewText { get; }
	}

	public class TextBox : TextControl
	{
		int caret;
		Range<int>? selection;

		public bool ReadOnly { get; set; }
		public int MaxLength { get; set; } = int.MaxValue;
		public string PlaceholderText { get; set; }
		public bool ShowBorder { get; set; } = true;
		public event EventHandler<TextChangingEventArgs> TextChanging;

		public override string Text
		{
			get => base.Text;
			set
			{
				// A new text puts the caret at its end, without a selection.
				if (base.Text == (value ?? "")) return;
				caret = (value ?? "").Length;
				selection = null;
				base.Text = value;
			}
		}

		public int CaretIndex
		{
			get => Math.Min(caret, Text.Length);
			set { caret = Math.Clamp(value, 0, Text.Length); selection = null; }
		}

		public Range<int> Selection
		{
			get => selection ?? new Range<int>(CaretIndex, CaretIndex - 1);
			set { selection = value; caret = Math.Clamp(value.Start, 0, Text.Length); }
		}

		public void SelectAll() => Selection = new Range<int>(0, Text.Length - 1);
	}

	// Mask characters as in .NET masked text: 0 9 # L ? A a C & are slots, > < | set the case, \ escapes, the rest are literals.
	public class FixedMaskedTextProvider
	{
		/// <summary>
		/// Only the mask is kept: the culture, prompt and ASCII arguments are ignored, where Eto's
		/// provider takes them into account.
		/// </summary>
		public FixedMaskedTextProvider(string mask, CultureInfo culture = null, bool allowPromptAsInput = true, bool restrictToAscii = false)
		{
			Mask = mask;
		}

		public string Mask { get; }

		public string Apply(string text)
		{
			var result = new StringBuilder();
			var literals = new StringBuilder();
			char casing = '|';
			int i = 0;
			for (int m = 0; m < Mask.Length && i < text.Length; m++)
			{
				char c = Mask[m];
				if (c is '>' or '<' or '|') { casing = c; continue; }
				bool escaped = c == '\\' && m + 1 < Mask.Length;
				if (escaped) c = Mask[++m];
				if (escaped || !"09#L?Aa&C".Contains(c))
				{
					literals.Append(c);
					if (text[i] == c) i++;
					continue;
				}
				while (i < text.Length && !Fits(c, text[i])) i++;
				if (i == text.Length) break;
				char ch = text[i++];
				result.Append(literals).Append(casing == '>' ? char.ToUpperInvariant(ch) : casing == '<' ? char.ToLowerInvariant(ch) : ch);
				literals.Clear();
			}
			return result.ToString();
		}

		static bool Fits(char slot, char c) => slot switch
		{
			'0' => char.IsDigit(c),
			'9' => char.IsDigit(c) || c == ' ',
			'#' => char.IsDigit(c) || c is ' ' or '+' or '-',
			'L' => char.IsLetter(c),
			'?' => char.IsLetter(c) || c == ' ',
			'A' => char.IsLetterOrDigit(c),
			'a' => char.IsLetterOrDigit(c) || c == ' ',
			'&' => !char.IsWhiteSpace(c),
			_ => true,
		};
	}

	public class MaskedTextBox : TextBox
	{
		public FixedMaskedTextProvider Provider { get; set; }
		public bool ShowPlaceholderWhenEmpty { get; set; }

		public override string Text
		{
			get => base.Text;
			set => base.Text = Provider == null || value == null ? value : Provider.Apply(value);
		}
	}

	public class TextArea : TextControl
	{
		int caret;
		public bool ReadOnly { get; set; }
		public int CaretIndex { get => Math.Min(caret, Text.Length); set => caret = Math.Clamp(value, 0, Text.Length); }
	}

	public class RichTextArea : TextArea
	{
		public string Rtf { get; set; }
	}

	public class NumericStepper : CommonControl
	{
		double value, minValue = double.MinValue, maxValue = double.MaxValue;

		// The value stays within MinValue..MaxValue.
		public double Value
		{
			get => value;
			set => this.value = Math.Clamp(value, minValue, Math.Max(minValue, maxValue));
		}

		public double MinValue { get => minValue; set { minValue = value; Value = this.value; } }
		public double MaxValue { get => maxValue; set { maxValue = value; Value = this.value; } }
		public double Increment { get; set; } = 1;
		public int DecimalPlaces { get; set; }
		public int MaximumDecimalPlaces { get; set; }
		public bool ReadOnly { get; set; }
	}

	public class ProgressBar : Control
	{
		public int Value { get; set; }
		public int MinValue { get; set; }
		public int MaxValue { get; set; } = 100;
	}

	public class DateTimePicker : CommonControl
	{
		DateTime? value;

		public DateTime? Value
		{
			get => value;
			set { if (this.value == value) return; this.value = value; ValueChanged?.Invoke(this, EventArgs.Empty); }
		}

		public DateTimePickerMode Mode { get; set; } = DateTimePickerMode.Date;
		public event EventHandler<EventArgs> ValueChanged;
	}

	public class FilePicker : Control
	{
		string filePath = "";

		public string FilePath
		{
			get => filePath;
			set
			{
				value ??= "";
				if (filePath == value) return;
				filePath = value;
				FilePathChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler<EventArgs> FilePathChanged;
		public FileAction FileAction { get; set; }
		public string Title { get; set; }
		public FileFilter CurrentFilter { get; set; }
	}
}
