using System;

using Xamarin.Forms;

using System.Text.RegularExpressions;

namespace welviTec.Behaviors
{
    // The ReleaseFilterValidatorBehavior implements a Attached Behavior for entry field validation.
    public class ReleaseFilterValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The key is private so only this behavior can change IsValid; bindings see it as
        /// read-only and it starts false.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly(propertyName: nameof(IsValid), returnType: typeof(bool),declaringType: typeof(ReleaseFilterValidatorBehavior),defaultValue: default(bool));
  
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        // Regex pattern for Release filter, allowing alphanumerics, and give characters ".-@;:+_,&!'\"\\s\\*#\\?\\(\\)="
        // Because the app UI will be distributed in different languages, some of the special characters may collate differently based on the language.
        // Therefore we analyze which unicode category the characters belong to: L=Letters, Nd=Decimal Digits, \s=Whitespace
        private const string filterRegex = @"^[\p{L}\p{Nd}\.\-@;:+_,\&\!\'\""\s\*\#\?\(\)\=]{1,35}$";

        /// <summary>
        /// Captured on attach so a valid result restores the Entry's own color rather than a fixed
        /// one.
        /// </summary>
        public Color OriginalTextColor;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            // Writing only on change keeps bindings from hearing a notification when the result is
            // the same.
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
            // On attachment, we initiate the process of looking for user input
            bindable.TextChanged += HandleTextChanged;
            // save the original Entry Text color for toggling back
            OriginalTextColor = bindable.TextColor;
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // A null NewTextValue or a match over 250 ms throws here; the catch leaves IsValid and
            // the color as they were.
            try
            {
                // Regular expression validation.  Check the result, the default is to match the regular expression, 
                // we simply toggle the validation result. While this behavior needs to be refined further in man cases,
                // in this app we keep it simple and set the text color to either black or red to indicate the valid/invalid
                // state of the field.
                IsValid = Regex.IsMatch(e.NewTextValue,filterRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                ((Entry)sender).TextColor = IsValid==true ? OriginalTextColor : Color.Red;
            }
            catch (Exception)
            {

            }
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            // Unhooking the handler stops the Entry from keeping this behavior alive and still
            // recoloring after removal.
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
