// Stand-in for the phone itself: its main thread, the prompts it puts before its user (alerts,
// action sheets, permission requests, the camera and photo library) and what it shows outside the
// app (intents, opened URIs). The stand-ins of Android and the libraries talk to it; the device
// program (stubs/device) shows it and answers for the user.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidHost
{
	public static class Phone
	{
		public class Prompt
		{
			public string Kind;
			public string Title;
			public string Message;
			public string[] Buttons;
			public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>();
		}

		// The main thread: whatever is posted runs on the device's thread when it pumps.
		class MainThreadContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { Phone.Post(() => d(state)); }
			public override void Send(SendOrPostCallback d, object state) {
				if (Thread.CurrentThread == MainThread) d(state); else base.Send(d, state);
			}
			public override SynchronizationContext CreateCopy() { return this; }
		}

		static readonly Queue<Action> queue = new Queue<Action>();
		public static readonly SynchronizationContext MainContext = new MainThreadContext();
		public static Thread MainThread { get; private set; }
		public static readonly List<Prompt> Prompts = new List<Prompt>();
		public static readonly List<string> Shown = new List<string>();

		/// <summary>Makes the calling thread the phone's main thread.</summary>
		public static void BecomeMainThread()
		{
			MainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(MainContext);
		}

		public static bool IsMainThread { get { return Thread.CurrentThread == MainThread; } }

		public static void Post(Action action)
		{
			lock (queue) { queue.Enqueue(action); Monitor.PulseAll(queue); }
		}

		/// <summary>Runs what the main thread has queued until nothing is left; true if anything ran.</summary>
		public static bool RunPending()
		{
			bool ran = false;
			while (true) {
				Action next;
				lock (queue) {
					if (queue.Count == 0) return ran;
					next = queue.Dequeue();
				}
				ran = true;
				try { next(); } catch (Exception e) { Console.WriteLine("main thread: " + e); }
			}
		}

		/// <summary>Pumps the main thread for the given time, running work as it arrives.</summary>
		public static void Pump(TimeSpan time)
		{
			DateTime end = DateTime.UtcNow + time;
			do {
				RunPending();
				lock (queue) {
					var left = end - DateTime.UtcNow;
					if (queue.Count == 0 && left > TimeSpan.Zero) Monitor.Wait(queue, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
				}
			} while (DateTime.UtcNow < end);
			RunPending();
		}

		/// <summary>Puts a prompt before the user; the task ends with the button (or text) the user answers.</summary>
		public static Task<string> Ask(string kind, string title, string message, params string[] buttons)
		{
			var prompt = new Prompt { Kind = kind, Title = title, Message = message, Buttons = buttons ?? new string[0] };
			lock (Prompts) Prompts.Add(prompt);
			return prompt.Answer.Task;
		}

		/// <summary>The user answers the newest open prompt; false when none is open.</summary>
		public static bool Answer(string answer)
		{
			Prompt prompt;
			lock (Prompts) {
				if (Prompts.Count == 0) return false;
				prompt = Prompts[Prompts.Count - 1];
				Prompts.RemoveAt(Prompts.Count - 1);
			}
			prompt.Answer.TrySetResult(answer);
			return true;
		}

		/// <summary>Something the phone shows outside the app: an intent's content, an opened URI.</summary>
		public static void Show(string what)
		{
			lock (Shown) Shown.Add(what);
			Console.WriteLine(what);
		}
	}
}
