/*
 * Re-checks an Entry's text against an e-mail pattern on each change, publishes the result as the
 * read-only bindable IsValid, and paints invalid text red. The entry's colour at attach time is
 * kept and put back when the text becomes valid again. Detaching removes the handler.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace welviTec.Behaviors
{
    /// <summary>
    /// Entry validation for an e-mail address; like ReleaseFilterValidatorBehavior, invalid text turns red.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Only this class holds the key, so bindings can read IsValid but never set it.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(propertyName: nameof(IsValid), returnType: typeof(bool), declaringType: typeof(EmailValidatorBehavior), defaultValue: default(bool));

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        private const string emailRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        public Color OriginalTextColor;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set
            {
                if (IsValid != value)
                {
                    SetValue(IsValidPropertyKey, value);
                    OnPropertyChanged();
                }
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
            OriginalTextColor = bindable.TextColor;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A null text or a match running past 250 ms throws, and the empty catch then
                // leaves IsValid and the colour as they were.
                IsValid = Regex.IsMatch(e.NewTextValue, emailRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).TextColor = IsValid ? OriginalTextColor : Color.Red;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
