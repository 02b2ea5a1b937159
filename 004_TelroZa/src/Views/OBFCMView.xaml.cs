using Autofac;
using TelroZa.Core;
using Xamarin.Forms;
using TelroZa.Converters;
using Xamarin.Forms.Xaml;

namespace TelroZa.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OBFCMView : ContentView
	{
		public OBFCMView()
		{
			InitializeComponent();
			lvOBDValues.ItemTemplate = CreateValueTemplate();
			lvOBFCMValues.ItemTemplate = CreateValueWithUnitTemplate();
		}

		/// <summary>
		/// Puts the input panel above the values when the view is upright, and beside them when it
		/// is at least as wide as high. The page calls this on appearing and on each turn; before
		/// the first layout the size is unknown (-1) and the upright form is used.
		/// </summary>
		public void AdjustLayout()
		{
			bool horizontal = Width > 0 && Width >= Height;

			// The input panel stays in the first row and column; only its spans change.
			Grid.SetRowSpan(inputPanel, horizontal ? 2 : 1);
			Grid.SetColumnSpan(inputPanel, horizontal ? 1 : 2);

			Grid.SetRow(valuesPanel, horizontal ? 0 : 1);
			Grid.SetColumn(valuesPanel, horizontal ? 1 : 0);
			Grid.SetRowSpan(valuesPanel, horizontal ? 2 : 1);
			Grid.SetColumnSpan(valuesPanel, horizontal ? 1 : 2);
		}

		#region Item Templates

		/// <summary>
		/// Looks up the converter on every access, so each row template build resolves it again;
		/// the view's own resources win over the application's. Yields null when neither defines
		/// it, and the caption then binds without conversion.
		/// </summary>
		private IValueConverter TranslationConverter
		{
			get
			{
				if (Resources != null && Resources.TryGetValue("translationConverter", out var converter))
					return converter as IValueConverter;

				object appConverter = null;
				// Null-conditional calls allow use before an Application exists; appConverter
				// stays null then.
				Application.Current?.Resources?.TryGetValue("translationConverter", out appConverter);
				return appConverter as IValueConverter;
			}
		}

		/// <summary>
		/// Builds the shared caption and value columns; a unit column is added only when withUnit
		/// is true, and the caller fills it.
		/// </summary>
		private Grid CreateRowGrid(bool withUnit)
		{
			var grid = new Grid();
			// Each row binds its own visibility to the item, so rows can be hidden one by one.
			grid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			if (withUnit)
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var captionLabel = new Label { HorizontalOptions = LayoutOptions.Start };
			Grid.SetColumn(captionLabel, 0);
			captionLabel.SetBinding(Label.TextProperty, new Binding("TranslationID", converter: TranslationConverter));
			grid.Children.Add(captionLabel);

			var valueLabel = new Label { HorizontalOptions = LayoutOptions.End };
			Grid.SetColumn(valueLabel, 1);
			valueLabel.SetBinding(Label.TextProperty, new Binding("DisplayValue"));
			grid.Children.Add(valueLabel);

			return grid;
		}

		private DataTemplate CreateValueTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = CreateRowGrid(false);
				return new ViewCell { View = grid };
			});
		}

		private DataTemplate CreateValueWithUnitTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = CreateRowGrid(true);

				var unitLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label)),
					HorizontalOptions = LayoutOptions.Start,
					WidthRequest = 32d
				};
				// Column 2 exists only because CreateRowGrid was called with true.
				Grid.SetColumn(unitLabel, 2);
				unitLabel.SetBinding(Label.TextProperty, new Binding("Unit"));
				grid.Children.Add(unitLabel);

				return new ViewCell { View = grid };
			});
		}

		#endregion Item Templates
	}
}
