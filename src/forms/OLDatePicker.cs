/*
 * Date picker in long-date format ("D") that limits choices to between 1825 days ago and tomorrow.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
  public class OLDatePicker : DatePicker
  {
    public OLDatePicker (DateTime date)
    {
      Format = "D";
      VerticalOptions = LayoutOptions.Center;
      Date = date;
      MinimumDate = DateTime.Today.Subtract(TimeSpan.FromDays(365 * 5));
      MaximumDate = DateTime.Today.AddDays(1);
    }
  }
}
