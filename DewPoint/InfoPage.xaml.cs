/*
 * Code-behind for an information page; its layout comes from compiled XAML and it adds no logic.
 */
namespace DewPoint
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	using DewPoint;
	using DewPoint.Controls;
	using DewPoint.Resources;
	using Xamarin.Essentials;



	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfoPage : ContentPage
	{
		public InfoPage()
		{
			// Builds the controls declared in the XAML; without this call the page stays empty.
			InitializeComponent();
		}
	}
}
