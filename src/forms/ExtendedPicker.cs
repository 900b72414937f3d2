/*
 * A horizontal row holding a title label and a platform Picker, which turns the picker's integer
 * selection into an item of a typed source list. When the picker changes, the typed item is
 * updated, SelectedItemChanged is raised and the SelectedItemDidChange hook runs. Subclasses must
 * set SourceItems and add display strings in the same order, because one index serves both.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace zalraRen.forms
{
	public class ExtendedPicker<T> : StackLayout
	{
		protected Label _titleLabel;
		protected Picker _picker;
		protected IList<T> _sourceItems;
		protected T _selectedItem;

		public event EventHandler<T> SelectedItemChanged;

		public IList<T> SourceItems
		{
			get
			{
				return _sourceItems;
			}
			set
			{
				_sourceItems = value;
			}
		}

		public T SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				_selectedItem = value;
				if (_sourceItems != null)
				{
					// Setting the picker index fires OnSelectedIndexChanged, which reloads the
					// item from the list and notifies listeners.
					_picker.SelectedIndex = _sourceItems.IndexOf(_selectedItem);
				}
			}
		}

		public ExtendedPicker()
		{
			_titleLabel = new Label()
			{
				Text = "",
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			_picker = new Picker()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			_picker.SelectedIndexChanged += OnSelectedIndexChanged;

			HorizontalOptions = LayoutOptions.FillAndExpand;
			Orientation = StackOrientation.Horizontal;
			Children.Add(_titleLabel);
			Children.Add(_picker);
		}

		public string Title
		{
			get
			{
				return _picker.Title;
			}
			set
			{
				_picker.Title = value;
				// The title shows both in the label beside the picker and as the picker's own
				// title.
				_titleLabel.Text = value;
			}
		}

		protected virtual void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			_selectedItem = _sourceItems[_picker.SelectedIndex];
			if (SelectedItemChanged != null)
			{
				SelectedItemChanged(this, _selectedItem);
			}

			// The hook runs after event subscribers, so subclass refreshes such as label colour
			// come last.
			SelectedItemDidChange();
		}

		protected virtual void SelectedItemDidChange()
		{
		}

		public void SetDisplayOptions(IEnumerable<string> options)
		{
			foreach (string o in options)
			{
				_picker.Items.Add(o);
			}
		}
	}
}
