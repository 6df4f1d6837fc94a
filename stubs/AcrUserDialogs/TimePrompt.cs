// Stand-in for Acr.UserDialogs (not served by any registry): the time prompt's preset and answer,
// as PdfView's time fields use them.
using System;

namespace Acr.UserDialogs
{
    public class TimePromptConfig
    {
        public TimeSpan SelectedTime { get; set; }
    }

    public class TimePromptResult
    {
        public TimePromptResult(TimeSpan selectedTime)
        {
            SelectedTime = selectedTime;
        }

        public TimeSpan SelectedTime { get; }
    }
}
