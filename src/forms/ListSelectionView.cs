/*
 * A tappable row showing a caption and the current choice. A tap pushes a ListSelectionPage onto
 * the parent page's navigation stack. The chosen index comes back through OnValueSelected, which
 * stores it and updates the value label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;


namespace zalraRen.forms
{	
	public class ListSelectionView<T> :  OLContentView
	{ 
		protected ContentPageWeakRef _parentVC;
		protected string _caption;
		protected List<T> _options;
		protected List<string> _displayOptions;
		protected int _selectedOption;
		protected Label _captionLabel;
		protected Label _valueLabel;

		/// <summary>
		/// T must be an enum, since Enum.GetValues rejects other types. The options are all its
		/// values in the order GetValues returns them, and selectedOption is found by Equals. A
		/// value that is not found gives -1, which the constructor cannot display.
		/// </summary>
		public static ListSelectionView<T> CreateListSelectionViewForEnum(ContentPage parentVC, string caption, T selectedOption, List<string> displayOptions)
		{
			var options = new List<T>((T[])Enum.GetValues(typeof(T)));
			var index = options.FindIndex(t => t.Equals(selectedOption));
			return new ListSelectionView<T>(parentVC, caption, options, index, displayOptions);
		}
		 					 


		public ListSelectionView(ContentPage parentVC, string caption, List<T> options, int selectedOption, List<string> displayOptions)
		{
			this._caption = caption;

			// Without display strings, each option's ToString is shown, so an enum value shows its
			// name.
			if (displayOptions == null)
			{
				displayOptions = options.Select(o => o.ToString()).ToList();
			}

			this._captionLabel = new Label { Text = caption, FontAttributes = FontAttributes.Bold};
			// selectedOption must be a valid index into displayOptions, or this line throws.
			this._valueLabel = new Label { Text = displayOptions[selectedOption].ToString(), HorizontalOptions = LayoutOptions.EndAndExpand, FontAttributes = FontAttributes.Bold, };
			this._valueLabel.TextColor = Color.Blue;
			this._parentVC = parentVC;
			this._options = options;
			this._displayOptions = displayOptions;
			this._selectedOption = selectedOption;

			var frame = new Frame { Padding = 7.0, HasShadow = true};
			var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
			stackLayout.Children.Add(this._captionLabel);
			stackLayout.Children.Add(this._valueLabel);
			frame.Content = stackLayout;
			this.Content = frame;

			var gr = new TapGestureRecognizer { Command = new Command(OnTapped) };
			Content.GestureRecognizers.Add(gr);
		}

		/// <summary>
		/// Virtual so a subclass can push a different page. The row texts come from
		/// _displayOptions, not from the options argument.
		/// </summary>
		protected virtual ListSelectionPage<T> CreateListSelectionPage(string caption, List<T> options, int selectedOption, Action<int> itemSelectedAction)
		{ 
			return new ListSelectionPage<T>(caption, options, selectedOption, itemSelectedAction, _displayOptions);
		}

		public void OnTapped()
		{
			this._parentVC.Navigation.PushAsync(CreateListSelectionPage(this._caption, this._options, this._selectedOption, this.OnValueSelected));
		}

		public virtual void OnValueSelected(int selectedIndex)
		{
			this._selectedOption = selectedIndex;
			this._valueLabel.Text = this._displayOptions[selectedIndex];
		}

		public int SelectedOption
		{
			get
			{
				return this._selectedOption;
			}
			// There is no range check, so an out-of-range index throws when the label is set,
			// after _selectedOption has already changed.
			set
			{
				this._selectedOption = value;
				this._valueLabel.Text = this._displayOptions[this._selectedOption];
			}
		}

		public T SelectedValue
		{
			get
			{
				return _options[this._selectedOption];
			}
		}
	}
}
