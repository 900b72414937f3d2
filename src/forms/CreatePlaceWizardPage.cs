using System;
using Xamarin.Forms;
using System.Collections.Generic;
using zalraRen.Core;
using System.Linq;

namespace zalraRen.forms
{
	/// <summary>
	/// Define the wizard pages for Adding a Place
	/// </summary>
	public abstract class CreatePlaceWizardPage : OLContentPage
	{
		protected CreatePlaceWizardStep _step;
		public abstract string PageTitle { get; }

		public abstract string GetDescription();

		public CreatePlaceWizardPage(CreatePlaceWizardStep step)
		{
			_step = step;
		}

		protected LocalPlace Place { get { return _step.Wizard.Place; } }

		/// <summary>
		/// Creates the next button.
		/// </summary>
		/// <returns>The next button.</returns>
		/// <param name="tapped">Tapped.</param>
		protected Xamarin.Forms.View CreateNextButton(Action tapped)
		{
			return new Button
			{
				Text = "Next",
				Command = new Command(tapped)
			};
		}

		/// <summary>
		/// Initializes the description section.
		/// </summary>
		/// <param name="s">The stack layout we will use to layout the UI</param>
		public virtual void InitializeDescriptionSection(Xamarin.Forms.StackLayout s)
		{
			// Shown 1-based; e.g. index 3 of 7 steps reads "Step 4/7". The total changes once a
			// category adds its steps.
			string stepText = $"Step {_step.StepIndex+1}/{_step.TotalSteps}: {GetDescription()}";
			var l = new Label
			{
				Text = stepText,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray
			};
			s.Children.Add(l);

			s.Children.Add(new BoxView()
			{
				HeightRequest = 4,
				BackgroundColor = Color.Black
			});
		}

		/// <summary>
		/// Initializes the edit section.
		/// </summary>
		/// <param name="s">S.</param>
		public virtual void InitializeEditSection(Xamarin.Forms.StackLayout s)
		{
		}

		public virtual bool ShouldAddNextStepButton()
		{
			return true;
		}

		/// <summary>
		/// Loads the page.
		/// </summary>
		public virtual void LoadPage()
		{
			// Subclasses set up their fields in constructors, so LoadPage must be called after
			// construction and before pushing.
			Title = PageTitle;

			var stackLayout = new StackLayout()
			{
				Padding = 5
			};

			// Order matters: description, then the edit controls, then Next at the bottom.
			InitializeDescriptionSection(stackLayout);

			InitializeEditSection(stackLayout);

			// SaveData will be called when we nav to the next page

			if (ShouldAddNextStepButton())
				stackLayout.Children.Add(CreateNextButton(NextStepTapped));

			Content = new ScrollView
			{
				Content = stackLayout,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
		}

		#region OLContentPage Overrides

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Leaving by back or Next saves without validating, so partial input is kept but never
			// blocks navigation.
			SaveData(false);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Continues to the next step in the place wizard
		/// </summary>
		protected virtual void NextStep()
		{
			_step.NextStep();
		}

		/// <summary>
		/// Saves the data. For this base class it doesn't do anything.
		/// </summary>
		/// <returns><c>true</c>, if data was saved, <c>false</c> otherwise.</returns>
		/// <param name="validate">Set this to true if you want to check to see if the data is valid.</param>
		protected virtual bool SaveData(bool validate)
		{
			return true;
		}

		/// <summary>
		/// Handles the next step tapped by user
		/// </summary>
		protected virtual void NextStepTapped()
		{
			// Validation happens only here; a page moves on only when SaveData reports valid.
			var valid = SaveData(true);
			if (valid)
				NextStep();
		}

		#endregion
	}

	/// <summary>
	/// DisplayPromptPage shows a simple prompt to the user
	/// </summary>
	public class DisplayPromptPage : CreatePlaceWizardPage
	{
		protected string _message;

		public DisplayPromptPage(DisplayPromptStep step)
			: base(step)
		{
			// The message is captured at construction; later changes to the step are not shown.
			_message = step.Message;
		}

		public override void InitializeEditSection(StackLayout s)
		{
			base.InitializeEditSection(s);

			s.Children.Add(new Label() { Text = _message });
		}

		public string Title;
		public string Description;

		public override string GetDescription()
		{
			return Description;
		}

		public override string PageTitle
		{
			get { return Title; }
		}
	}

    public class DisplayActionsPage : CreatePlaceWizardPage
    {
        protected string _message;
        protected string[] _actions;
        protected System.Action<string> _onAction;

        public DisplayActionsPage(CreatePlaceWizardStep step, string message, string[] actions, System.Action<string> onAction)
            : base(step)
        {
            _message = message;
            _actions = actions;
            _onAction = onAction;
        }

        public override void InitializeEditSection(StackLayout s)
        {
            base.InitializeEditSection(s);

            s.Children.Add(new Label() { Text = _message });
            // Each button passes its own text to the callback, so the caller matches actions by
            // their label.
            foreach (var action in _actions)
            {
                s.Children.Add(new Button()
                {
                    Text = action,
                    Command = new Command(() => {
                        _onAction(action);
                    })
                });

            }
        }

        public string Title;
        public string Description;

        public override string GetDescription()
        {
            return Description;
        }

        public override string PageTitle
        {
            get { return Title; }
        }
    }

	/// <summary>
	/// CreatePlaceWizardPageAddPhotos shows the user photos they have added and allows the user
	/// to add more photos from a device's library or by taking photos with the camera.
	/// </summary>
	public class CreatePlaceWizardPageAddPhotos : CreatePlaceWizardPage
	{
		protected List<LocalImage> _images;

		public CreatePlaceWizardPageAddPhotos(AddImagesStep step) : base(step)
		{
			// Shares the wizard's list, so photos added here go straight into the place's image
			// list.
			_images = step.Images;
		}

		public override void InitializeEditSection(StackLayout s)
		{
			base.InitializeEditSection(s);

			s.Children.Add(new ImagesView(this, _images, FileUtil.GetNewPlaceTempPath()));
		}

		public override string GetDescription()
		{
			return "Add photos of this place from your media library or take some photos with your camera.";
		}

		public override string PageTitle
		{
			get { return "Add Photos"; }
		}
	}

	/// <summary>
	/// CreatePlaceWizardRatePlace page
	/// </summary>
	public class CreatePlaceWizardPageRatePlace : CreatePlaceWizardPage
	{
		protected RatingView _ratingView;

		public CreatePlaceWizardPageRatePlace(RatePlaceStep step)
		: base(step)
		{
		}

		public override void InitializeEditSection(StackLayout s)
		{
			base.InitializeEditSection(s);

			_ratingView = new RatingView(_step.Wizard.UserRating);
            s.Children.Add(_ratingView);
		}

		public override string GetDescription()
		{
			return "Rate this place on a scale of 0 to 5.";
		}

		public override string PageTitle
		{
			get { return "Rate Place"; }
		}

		#region Private Methods

		protected override bool SaveData(bool validate)
		{
			// Stored rounded; the wizard keeps it for when this page is shown again.
			_step.Wizard.UserRating = _ratingView.ValueRounded;
			return base.SaveData(validate);
		}
		#endregion

	}
}
