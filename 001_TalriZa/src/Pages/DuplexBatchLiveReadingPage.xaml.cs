using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.CurrentActivity;
using Acr.UserDialogs;

using Galtadex.Mobile;
using Galtadex.Mobile.Droid;
using Galtadex.Mobile.Extensions;

using Com.Galtadex.Mobile.Gauges;
using Com.Galtadex.PCStiffMobileLib.Exceptions;
using Com.Galtadex.Plato.Entities;
using Java.Lang;

using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.Portable.Extensions;
using TalriZa.Portable.Utilities;
using TalriZa.SPINS;
using TalriZa.Utilities;
using Galtadex.Mobile.Views;
using Galtadex.Mobile.Views.Gauge;
using TalriZa.Portable.Helpers;
using TalriZa.Components;
using Galtadex.Plato.Entities.Coating;
using Xamarin.Forms.Internals;
using Com.Galtadex.ReadingLib.Exceptions;
using TalriZa.Converters;
using TalriZa.Pages.LimitRule.Single;
using Device = Galtadex.Mobile.Droid.Device;
using Double = System.Double;
using Int32 = System.Int32;
using Boolean = System.Boolean;
using TalriZa.Pages.LimitRule.Duplex;
using TalriZa.Pages.Reading;
using TalriZa.Pages.Batch;

namespace TalriZa.Pages
{
    public partial class DuplexBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Partial class: InitializeComponent is generated from the page's XAML layout, and this
        /// constructor is the only place here that builds the view tree, so removing or reordering
        /// the call leaves named elements unset.
        /// </summary>
        public DuplexBatchLiveReadingPage()
        {
            // Must run before anything touches controls declared in the layout; they are null
            // until this call returns.
            InitializeComponent();
        }
    }
}
