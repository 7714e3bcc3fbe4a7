/*
 * Single-line entry with an error label beneath it, validated against an ordered list of
 * ValidationRule predicates. Text, IsPassword, KeyboardType, ErrorText and MaxLength are bindable
 * properties whose change callbacks copy their values onto the inner entry or the label. Typed
 * text flows from the inner entry into Text, whose callback writes it back, raises TextChanged and
 * validates again once Validate has run. Validate stops at the first failing rule and shows that
 * rule's message, or ErrorText when the message is blank. It then sets IsValid, which marks the
 * entry and shows the label.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class ValidationEntry : StackLayout
    {
        private readonly Label errorLabel;
        private readonly EntryValid entry;
        private bool validated;
        private bool isValid;

        public static readonly BindableProperty TextProperty = BindableProperty.Create( 
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(ValidationEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Text set from code reaches the inner entry here. When the same value comes back
                // from the entry, this callback does not fire again. Checks run on each change
                // only after the first explicit Validate call.
                var control = bindable as ValidationEntry;
                control.entry.Text = newValue?.ToString();
                control.TextChanged?.Invoke(bindable, new TextChangedEventArgs(oldValue?.ToString(), newValue?.ToString())); 
                if (control.validated)
                {
                    control.Validate();
                }
            }
        );

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
            propertyName: "IsPassword",
            returnType: typeof(bool),
            declaringType: typeof(ValidationEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as ValidationEntry;
                control.entry.IsPassword = (bool)newValue;
            }
        );

        /// <summary>
        /// Maps the control's own ActionType onto the Keyboard of the same name. A null value is
        /// ignored, and the keyboard stays as it was.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(
            propertyName: "KeyboardType",
            returnType: typeof(ActionType),
            declaringType: typeof(ValidationEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (newValue == null)
                    return;
                var control = (bindable as ValidationEntry).entry;
                if (newValue is ActionType actionType)
                {
                    switch (actionType)
                    {
                        case ActionType.Plain:
                            control.Keyboard = Keyboard.Plain;
                            break;
                        case ActionType.Chat:
                            control.Keyboard = Keyboard.Chat;
                            break;
                        case ActionType.Default:
                            control.Keyboard = Keyboard.Default;
                            break;
                        case ActionType.Email:
                            control.Keyboard = Keyboard.Email;
                            break;
                        case ActionType.Numeric:
                            control.Keyboard = Keyboard.Numeric;
                            break;
                        case ActionType.Telephone:
                            control.Keyboard = Keyboard.Telephone;
                            break;
                        case ActionType.Text:
                            control.Keyboard = Keyboard.Text;
                            break;
                        case ActionType.Url:
                            control.Keyboard = Keyboard.Url;
                            break;
                    }
                }
            }
        );

        /// <summary>
        /// Fallback message that Validate uses when the failing rule has none of its own. Setting
        /// it also replaces the label text at once, even while the label is hidden.
        /// </summary>
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create( 
            propertyName: "ErrorText",
            returnType: typeof(string),
            declaringType: typeof(ValidationEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay, 
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = bindable as ValidationEntry;
                control.errorLabel.Text = newValue?.ToString();
            }
        );

        /// <summary>
        /// Copied onto the inner entry, which then limits how many characters can be typed.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(
            propertyName: "MaxLength",
            returnType: typeof(int),
            declaringType: typeof(ValidationEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (newValue == null)
                    return;
                var control = (bindable as ValidationEntry).entry;
                control.MaxLength = (int)newValue;
            }
        );

        /// <summary>
        /// Invoked from the Text callback with the old and new text, for changes from typing and
        /// from code alike.
        /// </summary>
        public EventHandler<TextChangedEventArgs> TextChanged;

        public ValidationEntry()
        {
            entry = new EntryValid();
            entry.TextChanged += Entry_TextChanged;
            errorLabel = new Label
            {
                TextColor = Color.Red,
                IsVisible = false,
                Margin = new Thickness(2, 0, 0, 0)
            };
            Rules = new List<ValidationRule>();
            Spacing = 5;
            Padding = 0;
            Children.Add(entry);
            Children.Add(errorLabel);
        }

        public List<ValidationRule> Rules { get; set; }

        public bool IsValid {
            get
            {
                return isValid;
            }
            set
            {
                isValid = value;
                entry.IsValid = isValid;
                errorLabel.IsVisible = !isValid;
                OnPropertyChanged(nameof(IsValid));
            }
        }
        public string Text {
            get
            {
                return GetValue(TextProperty)?.ToString();
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        public bool IsPassword {
            get
            {
                return (bool)GetValue(IsPasswordProperty);
            }
            set
            {
                SetValue(IsPasswordProperty, value);
            }
        }
        public ActionType KeyboardType
        {
            get
            {
                return (ActionType)GetValue(KeyboardProperty);
            }
            set
            {
                SetValue(KeyboardProperty, value);
            }
        }
        public string ErrorText
        {
            get
            {
                return GetValue(ErrorTextProperty)?.ToString();
            }
            set
            {
                SetValue(ErrorTextProperty, value);
            }
        }

        public int MaxLength
        {
            get
            {
                return (int)GetValue(MaxLengthProperty);
            }
            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text = e.NewTextValue;
        }

        /// <summary>
        /// Lets bindings choose a keyboard by enum value; the KeyboardType callback maps each
        /// member to the Keyboard with the same name.
        /// </summary>
        public enum ActionType
        {
            Plain,
            Chat,
            Default,
            Email,
            Numeric,
            Telephone,
            Text,
            Url
        }

        /// <summary>
        /// Example: with rules [required, at most 10 characters] and Text "", the first rule fails.
        /// Its message, or else ErrorText, is shown, IsValid becomes false and the second rule
        /// never runs.
        /// </summary>
        public bool Validate()
        {
            validated = true;
            foreach (var rule in Rules) 
            {
                var isValid = rule.Rule(Text);
                if (!isValid)
                {
                    if (!string.IsNullOrWhiteSpace(rule.ErrMsg))
                    {
                        errorLabel.Text = rule.ErrMsg;
                    }
                    else
                    {
                        errorLabel.Text = ErrorText;
                    }
                    IsValid = isValid;
                    return false;
                }
            } 

            // Reached only when every rule passes; an empty Rules list counts as valid.
            IsValid = true;
            return true;
        }

        /// <summary>
        /// Lets callers move keyboard focus into the inner entry through this wrapper.
        /// </summary>
        public void FocusEntry()
        {
            if (entry != null)
            {
                entry.Focus();
            }
        }
    }
}
