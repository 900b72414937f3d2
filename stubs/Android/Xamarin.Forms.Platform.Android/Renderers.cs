// Stand-in for Xamarin.Forms.Platform.Android's renderers: the Android view that stands for a Forms
// element (VisualElementRenderer, PageRenderer, ViewRenderer with its native Control, EditorRenderer)
// and ElementChangedEventArgs. AndroidHost.FormsScreen creates them for their elements.
using System;

namespace Xamarin.Forms.Platform.Android
{
	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		global::Android.Views.View View { get; }
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; private set; }
		public TElement NewElement { get; private set; }
	}

	public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		// Renderers made with no context (obsolete in the real library) take Forms.Context, the activity.
		protected VisualElementRenderer() : base(Forms.Context) { }

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element { get { return Element; } }
		global::Android.Views.View IVisualElementRenderer.View { get { return this; } }

		public void SetElement(VisualElement element)
		{
			var old = Element;
			Element = (TElement)element;
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
	}

	public class PageRenderer : VisualElementRenderer<Page>
	{
	}

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : Xamarin.Forms.View where TNativeView : global::Android.Views.View
	{
		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null) RemoveView(Control);
			Control = control;
			AddView(control);
		}

		// The native control fills the renderer.
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (Control != null) Control.Layout(0, 0, r - l, b - t);
		}
	}

	public class EditorRenderer : ViewRenderer<Editor, global::Android.Views.View>
	{
	}
}
