using System;
using System.Collections.Generic;
using Xamarin.Forms;
using zalraRen.Core;
using System.Linq;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace zalraRen.forms
{
	/// <summary>
	/// Defines the Wizard Page for Adding a Place
	/// </summary>
	public class CreatePlaceWizard
	{
		protected List<CreatePlaceWizardStep> _steps;
		protected SelectLocationStep _selectLocationStep;
		protected ContentPageWeakRef _parentPage;
		protected LocalPlace _place;
		protected List<LocalImage> _images;
		protected PlaceCategory _placeCategory;
		protected Location _placeLocation;
		public float UserRating { get; set; }

		public Xamarin.Forms.ContentPage ParentPage { get { return _parentPage; } }
		public LocalPlace Place { get { return _place; } }
		public List<LocalImage> Images { get { return _images; } }

		protected static string SavedPlaceFile()
		{
			// The draft lives as a single fixed file, so only one unfinished place can be resumed
			// at a time.
			return Path.Combine(FileUtil.GetNewPlaceTempPath(), "new_place.json");
		}
		public static void NukeSavedPlace()
		{
			FileUtil.NukeNewPlaceTempPath();
		}
		protected void LoadSavedPlaceImages()
		{
			// Clear first so resuming never duplicates images already in the list.
			_images.Clear();

			string tempFolderPath = FileUtil.GetNewPlaceTempPath();
			string[] files = Directory.GetFiles(tempFolderPath);
			foreach (var file in files)
			{
				// Only .jpg files count as photos; the JSON draft and anything else in the folder
				// are skipped.
				if (Path.GetExtension(file) == ".jpg")
					_images.Add(new LocalImage(file));
			}
		}
		/// <summary>
		/// Returns null when there is no draft or it cannot be read or parsed, so a corrupt file is
		/// treated the same as no draft.
		/// </summary>
		protected static LocalPlace SavedPlace()
		{
			LocalPlace p = null;
			string fileName = SavedPlaceFile();
			if (FileUtil.FileExists(fileName))
			{
				try
				{
					// A failure part-way through FromJSON must not leak a half-filled place, hence
					// the reset to null in the catch.
					p = new LocalPlace();
					using (var sr = new StreamReader(fileName, Encoding.UTF8))
					{
						string s = sr.ReadToEnd();
						var j = JObject.Parse(s);
						p.FromJSON(j);
						sr.Close();
					}
				}
				catch (Exception e)
				{
					//return null on an exception
                    ErrorUtil.LogError(e, "Caught exception while reading in saved local place");
					p = null;
				}
			}
			return p;
		}

		/// <summary>
		/// Saves the new place.
		/// </summary>
		public static void SaveNewPlace(LocalPlace p)
		{
			// Write failures are only logged; the wizard carries on and the draft on disk may be
			// stale or missing.
			try
			{
				// false overwrites the whole file, so the draft always holds only the latest save.
				using (var sw = new StreamWriter(SavedPlaceFile(), false, Encoding.UTF8))
				{
					JObject j = p.ToJSON();
					sw.Write(j.ToString());
					sw.Close();
				}
			}
			catch (Exception e)
			{
                ErrorUtil.LogError(e, "Caught exception while writing saved local place");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="zalraRen.forms.CreatePlaceWizard"/> class.
		/// </summary>
		/// <param name="parentPage">Parent page.</param>
		public CreatePlaceWizard(Xamarin.Forms.ContentPage parentPage)
		{
			// Default rating shown by the rate step until the user changes it.
			UserRating = LocalCheckIn.DEFAULT_RATING;
			_parentPage = parentPage;
			_images = new List<LocalImage>();

			// Steps must exist before Start, since StartFirstStep indexes _steps[0] and uses
			// _selectLocationStep.
			createInitialSteps();
		}

		#region TotalSteps

		public int TotalSteps { get { return _steps.Count; } }

		#endregion

		#region Steps

		/// <summary>
		/// Creates the initial steps.
		/// </summary>
		protected void createInitialSteps()
		{
			_steps = new List<CreatePlaceWizardStep>();

			// Each step is given its list position as its index, which StepFinished uses to find
			// the next step.
			_steps.Add(new InitialStep(this, _steps.Count));

			_selectLocationStep = new SelectLocationStep(this, _steps.Count);
			_steps.Add(_selectLocationStep);

			_steps.Add(new SelectCategoryStep(this, _steps.Count));
		}

		/// <summary>
		/// Returns the default number of initial steps.
		/// </summary>
		/// <returns>The steps count.</returns>
		protected int initialStepsCount()
		{
			// Must equal the number of steps added in createInitialSteps (initial, location,
			// category), or category steps would be cut or duplicated.
			return 3;
		}

		/// <summary>
		/// Adds all the steps needed for a the current selected place category
		/// </summary>
		protected void addStepsForPlaceCategory()
		{
			// Drop steps from any earlier category choice so picking again, after going back, does
			// not append a second set.
			int initialSteps = initialStepsCount();
			if (_steps.Count > initialSteps)
				_steps.RemoveRange(initialSteps, _steps.Count - initialSteps);

			//this category has a warning, if the user wants to add it
			if (!string.IsNullOrWhiteSpace(_placeCategory.AddWarning))
			{
				// The warning comes right after category selection, before any property steps.
				var prompt = new DisplayPromptStep(this, _steps.Count, _placeCategory.AddWarning);
				_steps.Add(prompt);
			}

			// Add the steps for the place category property defs
			foreach (var def in _placeCategory.PropertyDefs)
			{
				EnterPropertyStep step = null;
				// Ignored defs get no step, so their values stay unset unless filled in later on
				// the summary page.
				if (!ShouldIgnorePropDef(def))
					step = new EnterPropertyStep(def, this, _steps.Count);

				if (step != null)
					_steps.Add(step);
			}

			// Photos and rating always close the sequence, whatever the category.
			var addImagesStep = new AddImagesStep(this, _steps.Count);
			_steps.Add(addImagesStep);

            var ratePlaceStep = new RatePlaceStep(this, _steps.Count);
            _steps.Add(ratePlaceStep);
		}

		/// <summary>
		/// Some props should never be prompted for when adding a new place.
		/// </summary>
		static protected HashSet<string> _ignoredStepIdentifiers;
		protected static HashSet<string> IgnoredStepIdentifiers
		{
			get
			{
				if (_ignoredStepIdentifiers == null)
				{
					// we might want to not let the user manually enter some props ever
					_ignoredStepIdentifiers = new HashSet<string>(
						new[] {
							"attribution",
							"source_url",
							"open_for_business",
                            "date_verified",
                            "phone",
						}
					);
				}
				return _ignoredStepIdentifiers;
			}
		}

		/// <summary>
		/// Determines whether the specified propDef should be displayed as an entry point for the user
		/// </summary>
		/// <returns><c>true</c> if this instance should show prop def the specified propDef; otherwise, <c>false</c>.</returns>
		/// <param name="propDef">Property to test to see if we should exclude from the user experience.</param>
		protected bool ShouldIgnorePropDef(PropertyDef propDef)
		{
			// date_verified is ignored only while auto-update is on; otherwise the user must be
			// able to enter it.
			bool ignore = IgnoredStepIdentifiers.Contains(propDef.Identifier);

            // When auto-update is turned off, date_verified should not be ignored, so the user can enter it
            if (ignore && propDef.Identifier == "date_verified" && ServiceLocator.theLocator.AutoUpdateLocation == false)
                ignore = false;

			return ignore;
		}

		/// <summary>
		/// Starts the first step in the sequence.
		/// </summary>
		async public void StartFirstStep()
		{
			// The answer must reach the location step before it starts, as it picks GPS or manual
			// entry.
			bool atPlaceNow = await ParentPage.DisplayAlert("", "Are you at this place right now?", "YES", "NO");
			_selectLocationStep.SetAtPlaceNow(atPlaceNow);

			_steps[0].BeginThisStep();
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		async public void Start()
		{
			LocalPlace savedPlace = SavedPlace();
			if (null == savedPlace)
			{
				// Clear leftovers such as images or an unreadable draft so a fresh entry starts
				// empty.
				NukeSavedPlace();
				StartFirstStep();
			}
			else
			{
				string savedPlaceName = savedPlace.Name;
				string prompt = $"Do you want to continue to add '{savedPlaceName}'?";
				var result = await ParentPage.DisplayAlert("", prompt, "YES", "NO");
				if (result)
				{
					// Images are read from the temp folder because only the place itself is in the
					// JSON draft.
					LoadSavedPlaceImages();

                    var page = new CreatePlacePage(savedPlace, _images, UserRating);
					// Clear the wizard pages first so the summary sits directly above the home
					// page.
					await _parentPage.Navigation.PopToRootAsync();
					page.LoadPage();

					var homePage = zalraRen.forms.HomePage.theHomePage;
					homePage.Navigation.PushAsync(page).Forget();
				}
				else
				{
					NukeSavedPlace();
					StartFirstStep();
				}
			}
		}

		/// <summary>
		/// Steps the is finished.
		/// </summary>
		public void StepFinished(CreatePlaceWizardStep step)
		{
			//save the data to a file in case we crash
			if (null != _place && null != _place.Name && _place.Name.Length > 0)
			{
				SaveNewPlace(_place);
			}

			// Steps run strictly in list order; past the last one the summary page replaces the
			// wizard.
			int stepIndex = step.StepIndex + 1;
			if (stepIndex < _steps.Count)
			{
				_steps[stepIndex].BeginThisStep();
			}
			else
			{
				//we are finished so show the save place page
				showSummaryScreen();
			}
		}

		/// <summary>
		/// Places the category selected.
		/// </summary>
		public void PlaceCategorySelected(PlaceCategory category)
		{
			_placeCategory = category;
			// A new place each time, so values from an earlier category choice do not carry over.
			_place = new LocalPlace();
			// Relies on the location step having run first; _placeLocation is null otherwise.
			_place.SetFromLocation(_placeLocation);
			_place.PlaceCategory = _placeCategory;

			addStepsForPlaceCategory();
		}

		/// <summary>
		/// Places the location selected.
		/// </summary>
		public void PlaceLocationSelected(ILocation location)
		{
			// Copies the location into a wizard-owned Location rather than keeping the caller's
			// object.
			_placeLocation = new Location(location);
		}

		async protected void showSummaryScreen()
		{
			var page = new CreatePlacePage(_place, _images, UserRating);
			await _parentPage.Navigation.PopToRootAsync();
			page.LoadPage();

			var homePage = zalraRen.forms.HomePage.theHomePage;
			// Awaited so the review alert appears over the pushed summary page.
			await homePage.Navigation.PushAsync(page);

            page.DisplayAlert("", "Please review the information for this place, make any changes, then scroll down and Save it!", "OK").Forget();
		}

		#endregion
	}
}
