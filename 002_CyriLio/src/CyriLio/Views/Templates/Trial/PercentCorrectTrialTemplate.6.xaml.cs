using CyriLio.Enums;
using CyriLio.Models.Core;
using CyriLio.Models.Templates;
using CyriLio.Models.Trials;
using CyriLio.Services.Api;
using CyriLio.Services.Base;
using CyriLio.Views.Controls;
using ElteFen.Model.Templates.Enums;
using ElteFen.Model.Templates.Json;
using ElteFen.Core.Abstract;
using ElteFen.Core.Util;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLio.Views.Templates.Trial
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PercentCorrectTrialTemplate : DataTemplate
	{
		public PercentCorrectTrialTemplate()
		{
			// Loads the paired XAML layout for this template; without this call the template has
			// no content to create list items from.
			InitializeComponent();
		}
	}
}
