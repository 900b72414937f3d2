using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace zalraRen.forms
{
	/// <summary>
	/// One row of a SelectMultipleBasePage: the item and whether it is selected.
	/// </summary>
	public class WrappedSelection<T> : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public T Item { get; set; }

		protected bool _isSelected;
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected != value)
				{
					_isSelected = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
				}
			}
		}
	}

	/// <summary>
	/// A list in which the user selects several items: each row has a switch, and tapping a row
	/// toggles it. Rows show the item's LocalizedName.
	/// </summary>
	public class SelectMultipleBasePage<T> : OLContentPage
	{
		public List<WrappedSelection<T>> WrappedItems { get; protected set; }

		public SelectMultipleBasePage(List<T> items)
		{
			WrappedItems = items.Select(item => new WrappedSelection<T> { Item = item }).ToList();

			var listView = new ListView { ItemsSource = WrappedItems };
			listView.ItemTemplate = new DataTemplate(typeof(SwitchCell));
			listView.ItemTemplate.SetBinding(SwitchCell.TextProperty, "Item.LocalizedName");
			listView.ItemTemplate.SetBinding(SwitchCell.OnProperty, new Binding("IsSelected", BindingMode.TwoWay));
			listView.ItemTapped += (sender, e) =>
			{
				var wrapped = (WrappedSelection<T>)e.Item;
				wrapped.IsSelected = !wrapped.IsSelected;
				listView.SelectedItem = null;
			};

			Content = listView;
		}

		public List<T> GetSelection()
		{
			return WrappedItems.Where(w => w.IsSelected).Select(w => w.Item).ToList();
		}
	}
}
