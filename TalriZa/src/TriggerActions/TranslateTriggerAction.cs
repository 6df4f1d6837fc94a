/*
 * Trigger actions that animate a visual element from its current translation or opacity to set
 * target values over 400 ms with cubic ease-out.
 */
using Xamarin.Forms;

namespace TalriZa.TriggerActions
{
    public class TranslateTriggerAction : TriggerAction<VisualElement>
    {
        public double TranslateX { get; set; }

        public double TranslateY { get; set; }

        protected override void Invoke(VisualElement sender)
        {
            // Start values are read when the trigger fires, so the move begins from wherever the
            // element currently is. The X and Y animations run at the same time under separate
            // names.
            new Animation(
                d => sender.TranslationX = d,
                sender.TranslationX,
                TranslateX).Commit(sender, "TranslateTriggerActionX", length: 400, easing: Easing.CubicOut);

            new Animation(
                d => sender.TranslationY = d,
                sender.TranslationY,
                TranslateY).Commit(sender, "TranslateTriggerActionY", length: 400, easing: Easing.CubicOut);
        }
    }

    public class OpacityTriggerAction : TriggerAction<VisualElement>
    {
        public double Opacity { get; set; }

        /// <summary>
        /// The Opacity property is the target value; sender.Opacity, read at invoke time, is the
        /// start value.
        /// </summary>
        protected override void Invoke(VisualElement sender)
        {
            new Animation(
                d => sender.Opacity = d, 
                sender.Opacity,
                Opacity).Commit(sender, "OpacityTriggerAction", length: 400, easing: Easing.CubicOut);
        }
    }
}
