// Stand-in for Eto.Forms (not served here): the application object (invokes run inline) and UI timers that never elapse by themselves.
namespace Eto.Forms
{
	public class Application : Widget
	{
		static Application instance;

		// Created on first use: the host never creates one.
		public static Application Instance => LazyInitializer.EnsureInitialized(ref instance, () => new Application());

		public void AsyncInvoke(Action action) => action();
	}

	// Nothing elapses by itself and nothing here ticks: a started timer stays silent.
	public class UITimer : Widget
	{
		public double Interval { get; set; } = 1;
		public event EventHandler<EventArgs> Elapsed;

		public void Start() { }
		public void Stop() { }
	}
}
