using System.Windows.Input;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
	/// <summary>
	/// ILocationViewModel
	/// </summary>
	public interface ILocationViewModel
	{
		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		/// <value>
		/// The color.
		/// </value>
		Color Color { get; set; }
		/// <summary>
		/// Gets the command.
		/// </summary>
		/// <value>
		/// The command.
		/// </value>
		ICommand Command { get; }
		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		string Description { get; }
		/// <summary>
		/// Gets the latitude.
		/// </summary>
		/// <value>
		/// The latitude.
		/// </value>
		double Latitude { get; }
		/// <summary>
		/// Gets the longitude.
		/// </summary>
		/// <value>
		/// The longitude.
		/// </value>
		double Longitude { get; }
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
		string Title { get; set; }
	}
}
