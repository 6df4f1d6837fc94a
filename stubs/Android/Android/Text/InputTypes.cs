// Stand-in for Android.Text.InputTypes: the keyboard kinds, with Android's values.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        TextVariationNormal = 0,
        TextVariationUri = 16,
        TextVariationEmailAddress = 32,
        NumberFlagDecimal = 8192,
        TextFlagCapSentences = 16384,
        TextFlagNoSuggestions = 524288,
    }
}
