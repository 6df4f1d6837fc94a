// Stand-in for Acr.UserDialogs (not served by any registry): the dialogs the app opens through
// UserDialogs.Instance. Each one is written as a line to the console and completed at once with
// the answer of the matching static answer source, which a host program or a test sets; with no
// answer source set, every dialog is cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        /// <summary>
        /// Picks an action sheet option: gets the options' texts and returns the text of the one
        /// to run; null, or a text that names no option, cancels.
        /// </summary>
        public static Func<IReadOnlyList<string>, string> ActionSheetAnswer { get; set; }

        /// <summary>
        /// Answers a date prompt with the date picked; null cancels, keeping the preset date.
        /// </summary>
        public static Func<DatePromptConfig, DateTime?> DatePromptAnswer { get; set; }

        /// <summary>
        /// Answers a time prompt with the time of day picked; null cancels, keeping the preset time.
        /// </summary>
        public static Func<TimePromptConfig, TimeSpan?> TimePromptAnswer { get; set; }

        public void ActionSheet(ActionSheetConfig config)
        {
            var texts = config.Options.Select(x => x.Text).ToList();
            var answer = ActionSheetAnswer?.Invoke(texts);
            var chosen = config.Options.FirstOrDefault(x => x.Text == answer);
            var buttons = config.CancelText != null ? texts.Append(config.CancelText) : texts;
            Console.Out.WriteLine("[dialog] action sheet: " + string.Join(" | ", buttons) + " -> " + (chosen?.Text ?? "cancelled"));
            chosen?.Action?.Invoke();
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config)
        {
            var answer = DatePromptAnswer?.Invoke(config);
            var preset = config.SelectedDate.ToString("yyyy-MM-dd");
            Console.Out.WriteLine("[dialog] date prompt (preset " + preset + ") -> " + (answer?.ToString("yyyy-MM-dd") ?? "cancelled"));
            return Task.FromResult(new DatePromptResult(answer ?? config.SelectedDate));
        }

        public Task<TimePromptResult> TimePromptAsync(TimePromptConfig config)
        {
            var answer = TimePromptAnswer?.Invoke(config);
            var preset = config.SelectedTime.ToString(@"hh\:mm\:ss");
            Console.Out.WriteLine("[dialog] time prompt (preset " + preset + ") -> " + (answer?.ToString(@"hh\:mm\:ss") ?? "cancelled"));
            return Task.FromResult(new TimePromptResult(answer ?? config.SelectedTime));
        }
    }
}
