// Stand-in for Android.Text: input types and the text-change events of EditText.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextVariationEmailAddress = 32, TextVariationPassword = 128, NumberVariationPassword = 16 }

    public interface ISpanned { }
    public interface IInputFilter { }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(string editable) { Editable = editable; }
        /// <summary>
        /// Editable is a string here; Xamarin.Android passes an IEditable.
        /// </summary>
        public string Editable { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod { }
}
