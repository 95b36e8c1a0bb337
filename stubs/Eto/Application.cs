// Stand-in for Eto.Forms (not served here): the application object (invokes run inline) and UI timers ticked by hand.
namespace Eto.Forms
{
	public class Application : Widget
	{
		static Application instance;

		// Created on first use: the host never creates one.
		public static Application Instance => LazyInitializer.EnsureInitialized(ref instance, () => new Application());

		public void Invoke(Action action) => action();
		public void AsyncInvoke(Action action) => action();
	}

	// Nothing elapses by itself: the host or a test calls Tick (one timer) or TickAll (every started timer).
	public class UITimer : Widget
	{
		static readonly List<UITimer> running = new();

		public double Interval { get; set; } = 1;
		public bool Started { get; private set; }
		public event EventHandler<EventArgs> Elapsed;

		public void Start()
		{
			Started = true;
			lock (running) if (!running.Contains(this)) running.Add(this);
		}

		public void Stop()
		{
			Started = false;
			lock (running) running.Remove(this);
		}

		public void Tick()
		{
			if (Started) Elapsed?.Invoke(this, EventArgs.Empty);
		}

		public static void TickAll()
		{
			List<UITimer> timers;
			lock (running) timers = running.ToList();
			foreach (var t in timers) t.Tick();
		}

		protected override void Dispose(bool disposing)
		{
			Stop();
			base.Dispose(disposing);
		}
	}
}
