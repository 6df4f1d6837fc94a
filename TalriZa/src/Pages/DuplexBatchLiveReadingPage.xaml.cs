/*
 * Xamarin.Forms page code-behind whose constructor loads the XAML-defined layout, with base
 * behaviour inherited from FreshBasePage.
 */
using System;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

using Galtadex.Mobile;


using TalriZa.Extensions;
using TalriZa.Model;
using TalriZa.Portable.Extensions;
using TalriZa.Portable.Helpers;
using Xamarin.Forms.Internals;
using TalriZa.Converters;
using Double = System.Double;
using Int32 = System.Int32;
using Boolean = System.Boolean;

namespace TalriZa.Pages
{
    public partial class DuplexBatchLiveReadingPage : FreshBasePage
    {
        public DuplexBatchLiveReadingPage()
        {
            // InitializeComponent builds the controls declared in XAML, so it must run before any
            // named element is used, or those fields stay null.
            InitializeComponent();
        }
    }
}
