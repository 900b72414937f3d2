// Stand-in for Mono.Android's Android.Views and Android.Widget: views with a position on the screen
// (set by Layout, as Android's layout pass does), touch dispatch down the view tree, MotionEvent and a
// GestureDetector that recognises a tap; LinearLayout (horizontal, children share the width) and
// ImageView.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; Enabled = true; }

		public Context Context { get; private set; }
		public bool Enabled { get; set; }
		public ViewGroup Parent { get; internal set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>Places the view within its parent (pixels), then lets it place its children.</summary>
		public void Layout(int l, int t, int r, int b)
		{
			Left = l; Top = t; Width = r - l; Height = b - t;
			OnLayout(true, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

		public void GetLocationOnScreen(int[] location)
		{
			int x = 0, y = 0;
			for (View v = this; v != null; v = v.Parent) { x += v.Left; y += v.Top; }
			location[0] = x; location[1] = y;
		}

		internal bool Contains(MotionEvent e)
		{
			var at = new int[2];
			GetLocationOnScreen(at);
			return e.RawX >= at[0] && e.RawX < at[0] + Width && e.RawY >= at[1] && e.RawY < at[1] + Height;
		}

		public virtual bool DispatchTouchEvent(MotionEvent e) { return OnTouchEvent(e); }
		public virtual bool OnTouchEvent(MotionEvent e) { return false; }
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public int ChildCount { get { return children.Count; } }
		public View GetChildAt(int index) { return children[index]; }

		public void AddView(View child)
		{
			children.Add(child);
			child.Parent = this;
		}

		public void RemoveView(View child)
		{
			if (children.Remove(child)) child.Parent = null;
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) { return false; }

		/// <summary>The topmost child under the touch gets it first, unless this group intercepts it.</summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (!OnInterceptTouchEvent(e))
				for (int i = children.Count - 1; i >= 0; i--)
					if (children[i].Contains(e) && children[i].DispatchTouchEvent(e)) return true;
			return OnTouchEvent(e);
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
	}

	public class MotionEvent : Java.Lang.Object
	{
		public MotionEventActions Action { get; private set; }
		public long DownTime { get; private set; }
		public long EventTime { get; private set; }
		/// <summary>Position on the screen, in pixels.</summary>
		public float RawX { get; private set; }
		public float RawY { get; private set; }

		/// <summary>A touch event at screen position (x, y); times in milliseconds.</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, RawX = x, RawY = y };
		}
	}

	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) { return false; }
			public virtual bool OnSingleTapUp(MotionEvent e) { return false; }
		}

		const int TouchSlop = 24;           // pixels a finger may move and still tap
		const int LongPressTimeout = 500;   // milliseconds after which it is no tap

		readonly IOnGestureListener listener;
		MotionEvent down;

		public GestureDetector(IOnGestureListener listener) { this.listener = listener; }

		/// <summary>Recognises a tap: a down, then an up soon after and near it.</summary>
		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action) {
			case MotionEventActions.Down:
				down = e;
				return listener.OnDown(e);
			case MotionEventActions.Move:
				if (down != null && (Math.Abs(e.RawX - down.RawX) > TouchSlop || Math.Abs(e.RawY - down.RawY) > TouchSlop)) down = null;
				return false;
			case MotionEventActions.Up:
				var start = down;
				down = null;
				if (start != null && e.EventTime - start.EventTime < LongPressTimeout
					&& Math.Abs(e.RawX - start.RawX) <= TouchSlop && Math.Abs(e.RawY - start.RawY) <= TouchSlop)
					return listener.OnSingleTapUp(e);
				return false;
			default:
				down = null;
				return false;
			}
		}
	}
}

namespace Android.Views.Animations
{
	/// <summary>Only here so that the namespace exists (two renderers import it).</summary>
	public static class AnimationUtils
	{
	}
}

namespace Android.Widget
{
	using Android.Views;

	/// <summary>Lays its children out side by side, each an equal share of its width.</summary>
	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int n = ChildCount, w = r - l;
			for (int i = 0; i < n; i++)
				GetChildAt(i).Layout(w * i / n, 0, w * (i + 1) / n, b - t);
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		internal Android.Graphics.Bitmap Bitmap { get; private set; }

		public void SetImageBitmap(Android.Graphics.Bitmap bm) { Bitmap = bm; }
	}
}
