// Stand-in for Acr.UserDialogs (not served by any registry): the date prompt's preset and answer,
// as PdfView's date fields use them.
using System;

namespace Acr.UserDialogs
{
    public class DatePromptConfig
    {
        public DateTime SelectedDate { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(DateTime selectedDate)
        {
            SelectedDate = selectedDate;
        }

        public DateTime SelectedDate { get; }
    }
}
