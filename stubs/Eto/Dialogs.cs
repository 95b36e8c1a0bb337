// Stand-in for Eto.Forms (not served here): message boxes and common dialogs that never block; the user queue answers them.
using System.Collections.ObjectModel;
using Eto.Drawing;

namespace Eto.Forms
{
	// The user, for windows that would wait for one. Tests and the example fill this queue; each modal window
	// shown (Dialog.ShowModal, MessageBox.Show, CommonDialog.ShowDialog) takes the next answer, in order:
	// - an Action<TDialog>, for a dialog: it is called with the open dialog and may fill fields, click buttons and close it
	//   (a dialog still open afterwards is closed, as by the window's close box);
	// - a DialogResult: the answer of a message box or common dialog, or the Result of a Dialog<DialogResult>;
	// - any other value of a Dialog<T>'s T: its Result (the dialog then closes);
	// - a string: the file chosen in a file dialog, or the folder in a folder dialog (the result is Ok).
	// With nothing queued a window is dismissed: a dialog keeps the Result it has, file/folder/about dialogs
	// return Cancel, a message box returns Ok (OK button only), No (Yes/No) or Cancel (OK/Cancel, Yes/No/Cancel).
	// An answer that does not fit the window throws. Shown lists what was shown: "Dialog: <title>",
	// "MessageBox: <caption>: <text>", "<dialog type>: <title>".
	public static class UserQueue
	{
		static readonly Queue<object> answers = new();
		static readonly List<string> shown = new();

		public static void Enqueue<TDialog>(Action<TDialog> userAction) where TDialog : Window => Add(new Action<Window>(w => userAction((TDialog)w)));
		public static void Enqueue(object answer) => Add(answer ?? throw new ArgumentNullException(nameof(answer)));

		static void Add(object answer) { lock (answers) answers.Enqueue(answer); }

		public static IReadOnlyList<string> Shown { get { lock (answers) return shown.ToList(); } }

		public static void Clear()
		{
			lock (answers) { answers.Clear(); shown.Clear(); }
		}

		internal static object Next(string description)
		{
			lock (answers)
			{
				shown.Add(description);
				return answers.Count > 0 ? answers.Dequeue() : null;
			}
		}

		internal static Exception Misfit(object answer, string window) =>
			new InvalidOperationException($"The user queue's next answer ({answer}) does not fit the window shown ({window}).");
	}

	public enum MessageBoxButtons { OK, OKCancel, YesNo, YesNoCancel }
	public enum MessageBoxType { Information, Warning, Error, Question }
	public enum MessageBoxDefaultButton { Default = 0, OK = 1, No = 2 }

	public static class MessageBox
	{
		public static DialogResult Show(string text, MessageBoxType type = MessageBoxType.Information) =>
			Ask(text, null, MessageBoxButtons.OK);

		public static DialogResult Show(string text, string caption, MessageBoxType type = MessageBoxType.Information) =>
			Ask(text, caption, MessageBoxButtons.OK);

		public static DialogResult Show(Control parent, string text, string caption, MessageBoxType type = MessageBoxType.Information) =>
			Ask(text, caption, MessageBoxButtons.OK);

		public static DialogResult Show(Control parent, string text, MessageBoxButtons buttons, MessageBoxType type = MessageBoxType.Information,
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default) =>
			Ask(text, null, buttons);

		public static DialogResult Show(Control parent, string text, string caption, MessageBoxButtons buttons, MessageBoxType type = MessageBoxType.Information,
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Default) =>
			Ask(text, caption, buttons);

		static DialogResult Ask(string text, string caption, MessageBoxButtons buttons)
		{
			var answer = UserQueue.Next("MessageBox: " + (string.IsNullOrEmpty(caption) ? text : caption + ": " + text));
			return answer switch
			{
				null => buttons switch
				{
					MessageBoxButtons.OK => DialogResult.Ok,
					MessageBoxButtons.YesNo => DialogResult.No,
					_ => DialogResult.Cancel,
				},
				DialogResult result => result,
				_ => throw UserQueue.Misfit(answer, "a message box"),
			};
		}
	}

	public abstract class CommonDialog : Widget
	{
		public DialogResult ShowDialog(Control parent) => ShowDialog(parent?.ParentWindow);

		public virtual DialogResult ShowDialog(Window parent)
		{
			var answer = UserQueue.Next(GetType().Name + ": " + Caption);
			return answer switch
			{
				null => DialogResult.Cancel,
				DialogResult result => result,
				string path when Choose(path) => DialogResult.Ok,
				_ => throw UserQueue.Misfit(answer, GetType().Name),
			};
		}

		internal abstract string Caption { get; }
		internal virtual bool Choose(string path) => false;
	}

	public class FileFilter
	{
		public FileFilter(string name, params string[] extensions) { }
	}

	public abstract class FileDialog : CommonDialog
	{
		public string Title { get; set; }
		public string FileName { get; set; }
		public Collection<FileFilter> Filters { get; } = new();
		internal override string Caption => Title;
		internal override bool Choose(string path) { FileName = path; return true; }
	}

	public class OpenFileDialog : FileDialog
	{
		public bool MultiSelect { get; set; }
	}

	public class SaveFileDialog : FileDialog { }

	public class SelectFolderDialog : CommonDialog
	{
		public string Title { get; set; }
		public string Directory { get; set; }
		internal override string Caption => Title;
		internal override bool Choose(string path) { Directory = path; return true; }
	}

	public class AboutDialog : CommonDialog
	{
		public string Title { get; set; }
		public string ProgramName { get; set; }
		public string ProgramDescription { get; set; }
		public string Version { get; set; }
		public string Copyright { get; set; }
		public string License { get; set; }
		public Uri Website { get; set; }
		public string WebsiteLabel { get; set; }
		public Image Logo { get; set; }
		internal override string Caption => Title;
	}
}
