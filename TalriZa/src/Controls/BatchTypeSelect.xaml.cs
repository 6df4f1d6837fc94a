using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using System;
using Xamarin.Forms;

namespace TalriZa.Controls
{
    /// <summary>
    ///  Batch Type - Fixed or Collect
    /// </summary>
    public partial class BatchTypeSelect : Grid
    {
        public BatchTypeSelect()
        {
            // Loads the XAML; all bindings, including SubViewType, resolve against the inherited
            // BindingContext.
            InitializeComponent();
        }
    }
}
