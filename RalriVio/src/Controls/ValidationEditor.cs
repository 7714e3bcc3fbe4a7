/*
 * Multi-line text editor with an error label beneath it, checked against an ordered list of
 * ValidationRule predicates. Typing flows from the inner editor into the Text bindable property.
 * Its callback writes the text back, raises TextChanged and, once Validate has been called at
 * least once, validates again. Validate stops at the first failing rule, shows that rule's message
 * and sets IsValid, whose setter marks the editor and toggles the error label.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class ValidationEditor : StackLayout
    {
        private readonly Label errorLabel;
        private readonly MyEditor entry;
        private bool validated;
        private bool isValid;

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(ValidationEditor),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Writing the same text back does not loop, because a bindable property fires its
                // callback only when the value changes. Edits are not checked until the first
                // Validate call, so no error shows before then.
                var control = bindable as ValidationEditor;
                control.entry.Text = newValue?.ToString();
                control.TextChanged?.Invoke(bindable, new TextChangedEventArgs(oldValue?.ToString(), newValue?.ToString()));
                if (control.validated)
                {
                    control.Validate();
                }
            }
        );

        /// <summary>
        /// Checked in list order; an empty list always validates as true.
        /// </summary>
        public List<ValidationRule> Rules { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public bool IsValid
        {
            get
            {
                return isValid;
            }
            set
            {
                isValid = value;
                // Keeps the inner editor's own valid flag and the error label's visibility in step
                // with this value.
                entry.IsValid = isValid;
                errorLabel.IsVisible = !isValid;
                OnPropertyChanged(nameof(IsValid));
            }
        }
        public string Text
        {
            get
            {
                return GetValue(TextProperty)?.ToString();
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public ValidationEditor()
        {
            entry = new MyEditor
            {
                HeightRequest = 100,
            };
            entry.TextChanged += Entry_TextChanged;
            errorLabel = new Label
            {
                TextColor = Color.Red,
                IsVisible = false,
                Margin = new Thickness(2, 0, 0, 0)
            };
            Rules = new List<ValidationRule>();
            Spacing = 0;
            Padding = 0;
            Children.Add(entry);
            Children.Add(errorLabel);
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text = e.NewTextValue;
        }

        public bool Validate()
        {
            validated = true;
            foreach (var rule in Rules)
            {
                var isValid = rule.Rule(Text);
                if (!isValid)
                {
                    // A failing rule with a blank message leaves the label showing whatever text
                    // it had before.
                    if (!string.IsNullOrWhiteSpace(rule.ErrMsg))
                    {
                        errorLabel.Text = rule.ErrMsg;
                    }
                    IsValid = isValid;
                    return false;
                }
            }

            // Reached only when every rule passes, which includes an empty Rules list.
            IsValid = true;
            return true;
        }
    }
}
